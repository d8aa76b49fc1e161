/*
 * Shows a confirm-or-cancel dialog that scales in and fades out with DOTween tweens set to ignore
 * Time.timeScale, so it still animates while the game is paused. GetEvent stores one callback per
 * button. Pressing either button clears both callbacks, starts the fade and then runs the stored
 * callback, so each stored callback fires at most once per GetEvent call.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace NORDEVEX
{
    /// <summary>
    /// Confirmation popup: the confirm or cancel button runs the callback given to GetEvent, then
    /// the window fades out and hides, which clears the popup manager's showing flag.
    /// </summary>
    public class ConfirmPopup : PopupWindowBase
    {
        [SerializeField] protected Button B_confirm;

        private Action onConfirm;
        private Action onCancel;
        private Tween tween;

        protected void OnEnable()
        {
            B_confirm.onClick.AddListener(Confirm);
            B_cancel.onClick.AddListener(Cancel);
        }

        protected override void OnDisable()
        {
            B_confirm.onClick.RemoveAllListeners();
            base.OnDisable();
        }

        public override void GetEvent(Action OnConfirm, Action OnCancel)
        {
            onConfirm = OnConfirm;
            onCancel = OnCancel;
        }

        public void Confirm()
        {
            // The callback is copied and both fields are cleared before the fade starts, so a
            // second click during the fade finds nothing to run.
            var callback = onConfirm;
            onConfirm = null;
            onCancel = null;
            Fade();
            callback?.Invoke();
        }

        public override void Cancel()
        {
            var callback = onCancel;
            onConfirm = null;
            onCancel = null;
            Fade();
            callback?.Invoke();
        }

        public override void Hide()
        {
            tween?.Kill();
            // Puts the scale back to statScale so the next ShowAnimation grows from it up to full
            // size again.
            main.transform.localScale = Vector3.one * statScale;
            base.Hide();
        }

        protected override void ShowAnimation()
        {
            // Both animations share one tween field; killing the old one keeps a scale tween and a
            // fade tween from running on main together.
            tween?.Kill();
            tween = main.transform.DOScale(Vector3.one, durationAnim).SetUpdate(true);
        }

        protected override void Fade()
        {
            tween?.Kill();
            // Hide runs only when the fade completes; a tween killed first, by Hide, OnDestroy or
            // a new show, skips that callback.
            tween = main.GetComponent<CanvasGroup>().DOFade(0, durationFade).OnComplete(() => Hide()).SetUpdate(true);
        }

        private void OnDestroy()
        {
            tween?.Kill();
        }
    }
}
