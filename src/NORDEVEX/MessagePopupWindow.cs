/*
 * Implements a message popup that closes through its cancel button. The cancel listener is added
 * on enable and removed on disable. While the popup is active, the "Select" action or the Return
 * key presses that button. Cancel runs the stored callback once, guarded by the closing flag, then
 * fades the CanvasGroup out and calls Hide.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using NORDEVEX.UI;

namespace NORDEVEX
{
    public class MessagePopupWindow : PopupWindowBase
    {

        System.Action OnClose;
        Tween tween;
        bool closing;
        protected void OnEnable()
        {
            B_cancel.onClick.AddListener(Cancel);
        }

        protected override void OnDisable()
        {
            // RemoveAllListeners clears every runtime listener on the button, not just Cancel.
            B_cancel.onClick.RemoveAllListeners();
        }
        private void Update()
        {
            if (UIGetInputRewired.Instance.PlayerUI.GetButtonDown("Select") || Input.GetKeyDown(KeyCode.Return))
            {
                B_cancel.onClick?.Invoke();
            }
        }
        public override void Cancel()
        {
            if (closing) return;
            closing = true;
            OnClose?.Invoke();
            Fade();
        }

        public override void Hide()
        {
            // Resetting the scale to statScale means the next ShowAnimation tweens up from that
            // size to one.
            main.transform.localScale = Vector3.one * statScale;
            base.Hide();
        }

        public override PopupWindowBase Show(string message = "", string title = null, Sprite avatar = null, System.Action OnClickPopup = null)
        {
            // The callback is kept for Cancel, and the closing flag is reset so this showing can
            // close again.
            OnClose = OnClickPopup;
            closing = false;
            base.Show(message, title, avatar, OnClickPopup);
            return this;
        }

        protected override void ShowAnimation()
        {
            // Any running scale or fade tween is killed first so two tweens never drive the window
            // at once.
            tween?.Kill();
            tween = main.transform.DOScale(Vector3.one, durationAnim).SetUpdate(true);
        }

        protected override void Fade()
        {
            tween?.Kill();
            tween = main.GetComponent<CanvasGroup>().DOFade(0, durationFade).OnComplete(() => Hide()).SetUpdate(true);
        }
        private void OnDestroy()
        {
            tween?.Kill();
        }
    }
}
