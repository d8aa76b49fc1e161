using System;
using DG.Tweening;
using UnityEngine;

namespace NORDEVEX.UI
{
    /// <summary>
    /// The pause screen's stat panel: the same rows as UIStatPanel, plus a fade-out before the
    /// pause screen closes.
    /// </summary>
    public class UIStatPanelV2 : UIStatPanel
    {
        [SerializeField] private CanvasGroup canvasGroup;
        [SerializeField] private float hideDuration = 0.2f;

        private Tween _hideTween;

        /// <summary>
        /// Fades the panel out on unscaled time, runs onComplete, then puts the alpha back so the
        /// next open shows the panel.
        /// </summary>
        public void HideAnimated(Action onComplete)
        {
            _hideTween?.Kill();
            if (canvasGroup == null || !gameObject.activeInHierarchy)
            {
                onComplete?.Invoke();
                return;
            }

            _hideTween = canvasGroup.DOFade(0f, hideDuration).SetUpdate(true).OnComplete(() =>
            {
                onComplete?.Invoke();
                canvasGroup.alpha = 1f;
            });
        }

        private void OnDestroy()
        {
            _hideTween?.Kill();
        }
    }
}
