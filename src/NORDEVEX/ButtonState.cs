/*
 * Turns pointer events into selection and click actions for a UI button, but only while the cursor
 * manager reports mouse control. Pointer enter and move pass this instance to whoever set
 * updateButtonID, and a pointer click goes to EmitOnClick. EmitOnClick plays the feedbacks, a
 * confirm sound and the Button's onClick, and it can also be called directly. OnSelected fades the
 * hover image in to alpha or out to zero. Start resolves the sound player and sets the duration of
 * the scale feedback.
 */
using UnityEngine.EventSystems;
using DG.Tweening;
using System;
using UnityEngine;
using UnityEngine.UI;
using MoreMountains.Feedbacks;
using VContainer;

namespace NORDEVEX
{
    public class ButtonState : MonoBehaviour, IPointerEnterHandler, IPointerMoveHandler, IPointerClickHandler
    {
        [SerializeField] private Image hover;
        [SerializeField] private float alpha;
        [SerializeField] private float timeDuration = 0.1f;
        [SerializeField] private float fadeDuration = 0.1f;
        [SerializeField] private Button btn;
        [SerializeField] private Ease easeTween = Ease.OutQuad;
        [SerializeField] private MMFeedbacks _feedbacks;

        private ISoundPlayer _soundPlayer;
        public Action<ButtonState> updateButtonID;

        private void Start()
        {
            _soundPlayer = CoreLifetimeScope.SharedContainer.Resolve<ISoundPlayer>();
            _feedbacks.Initialization();
            // The feedback list must hold an MMFeedbackScale labelled "Scale". Its animation
            // duration is then set to timeDuration.
            var scale = _feedbacks.Feedbacks.Find(fb => fb.Label == "Scale") as MMFeedbackScale;
            scale!.AnimateScaleDuration = timeDuration;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (!gameObject.activeSelf) return;
            // The cursor manager is resolved again on every event, so a change of control mode
            // takes effect on the next pointer event.
            if (CoreLifetimeScope.SharedContainer.Resolve<ICursorManager>().GameControlState != ControlState.Mouse) return;
            updateButtonID?.Invoke(this);
        }

        public void OnSelected(bool isSelected)
        {
            if (isSelected)
            {
                _soundPlayer?.PlayUISound(GameSoundID.MenuScrollItem);
                // SetUpdate(true) runs the fade on unscaled time, so it still plays when
                // Time.timeScale is zero.
                hover.DOFade(alpha, fadeDuration).SetEase(easeTween).SetUpdate(true).OnComplete(() => hover.gameObject.SetActive(true));
            }
            else
            {
                hover.DOFade(0f, fadeDuration).SetEase(easeTween).SetUpdate(true).OnComplete(() => hover.gameObject.SetActive(false));
            }
        }

        public void OnPointerMove(PointerEventData eventData)
        {
            if (!gameObject.activeSelf) return;
            if (CoreLifetimeScope.SharedContainer.Resolve<ICursorManager>().GameControlState != ControlState.Mouse) return;
            updateButtonID?.Invoke(this);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (!gameObject.activeSelf) return;
            if (CoreLifetimeScope.SharedContainer.Resolve<ICursorManager>().GameControlState != ControlState.Mouse) return;
            EmitOnClick();
        }

        public void EmitOnClick()
        {
            _feedbacks.PlayFeedbacks();
            _soundPlayer?.PlayUISound(GameSoundID.MenuSelectConfirm);
            // The Button's own listeners run last, after the feedback and the sound have started.
            btn.onClick?.Invoke();
        }
    }
}
