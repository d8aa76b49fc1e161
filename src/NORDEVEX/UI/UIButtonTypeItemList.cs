/*
 * One tab button of an item list: it stores its type as an int, recolours its label when selected
 * and shows a hover highlight. Pointer enter and exit events from a UIHandlePointer on the same
 * object drive the hover state.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VContainer;

namespace NORDEVEX.UI
{
    public class UIButtonTypeItemList : MonoBehaviour
    {
        [SerializeField] protected bool isArmory = true;
        [SerializeField] private TypeItemList type;
        [SerializeField] private Button _button;
        [SerializeField] private TextMeshProUGUI text;
        [SerializeField] private Image hover;

        private ISoundPlayer _soundPlayer;

        public event Action OnHovered;

        private void Awake()
        {
            _soundPlayer = CoreLifetimeScope.SharedContainer.Resolve<ISoundPlayer>();
            // The sound player is resolved first, and HoverButton(false) plays no sound in any
            // case.
            HoverButton(false);

            var handlePointer = GetComponent<UIHandlePointer>();
            handlePointer.OnEnter += () => HoverButton(true);
            handlePointer.OnExit += () => HoverButton(false);
        }

        public Button ButtonTypeItemList => _button;
        /// <summary>
        /// The enum is exposed as an int so different enum types can be compared against it, and
        /// subclasses may override it.
        /// </summary>
        public virtual int Type => (int) type;
        
        public void SelectButton(Color color)
        {
            text.color = color;
        }

        /// <summary>
        /// The sound plays only when hovering starts, but OnHovered fires for both true and false.
        /// </summary>
        public void HoverButton(bool isHover)
        {
            if (isHover)
            {
                _soundPlayer.PlayUISound(GameSoundID.UIItemChange);
            }
            hover.gameObject.SetActive(isHover);
            OnHovered?.Invoke();
        }
    }
}
