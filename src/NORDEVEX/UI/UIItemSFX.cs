using NORDEVEX.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace NORDEVEX.UI
{
    /// <summary>
    /// We've tried to very vigorously trace SFX sources so we can limit
    /// excessively playing a single sfx.
    /// 
    /// IMPORTANT: Make-sure to commit any sfx changes in ANY prefab before
    /// adding this component.
    /// </summary>
    public class UIItemSFX : MonoBehaviour,
        IPointerEnterHandler,
        IPointerDownHandler,
        IPointerExitHandler
    {
        public GameSoundID onPointerEnterSoundID = GameSoundID.SELECT;
        public GameSoundID onPointerDownSoundID = GameSoundID.CONFIRM;

        /// <summary>
        /// The enter sound plays once per hover and stays quiet until the pointer leaves.
        /// </summary>
        private bool _entered = false;

        public void OnPointerDown(PointerEventData eventData)
        {
            // No sound plays when a Button is present but not interactable. Objects without a
            // Button always play.
            var button = GetComponent<Button>();
            if (button != null && !button.IsInteractable()) return;

            SoundManager.Instance.PlayUISound(onPointerDownSoundID);
        }

        public void OnPointerEnter (PointerEventData eventData)
        {
            if (!_entered)
            {
                _entered = true;
                SoundManager.Instance.PlayThrottledUISound(onPointerEnterSoundID);
            }

        }

        public void OnPointerExit(PointerEventData eventData)
        {
            _entered = false;
        }

        /// <summary>
        /// Lets navigation that is not driven by the pointer play the same sounds.
        /// </summary>
        public void PlayClickSfx()
        {
            SoundManager.Instance.PlayUISound(onPointerDownSoundID);
        }
        public void PlayHoverSfx()
        {
            SoundManager.Instance.PlayThrottledUISound(onPointerEnterSoundID);
        }
    }
}
