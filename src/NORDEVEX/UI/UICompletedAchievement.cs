using System;
using DG.Tweening;
using NORDEVEX.Collector;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace NORDEVEX.UI
{
    /// <summary>
    /// The toast shown when an achievement is completed: it fades in with the achievement's name,
    /// description and image, stays, fades out, then raises OnCompletedShow so the next queued one
    /// can show. Runs on unscaled time, so it also plays while the game is paused.
    /// </summary>
    public class UICompletedAchievement : MonoBehaviour
    {
        [SerializeField] private CanvasGroup canvasGroup;
        [SerializeField] private TextMeshProUGUI nameAchievement;
        [SerializeField] private TextMeshProUGUI descriptionAchievement;
        [SerializeField] private Image imageAchievement;

        [Header("Tween")]
        [SerializeField] private float fadeDuration = 0.3f;
        [SerializeField] private float showDuration = 3f;
        [SerializeField] private Ease fadeEase = Ease.OutQuad;

        public event Action<ConditionData> OnCompletedShow;

        public bool IsShowing { get; private set; }

        private Sequence _sequence;

        private void Awake()
        {
            canvasGroup.alpha = 0;
            canvasGroup.interactable = false;
        }

        public void Show(ConditionData data)
        {
            IsShowing = true;
            UIInforQuest.Resolve(data.condition, out var name, out var des);
            nameAchievement.text = name;
            if (descriptionAchievement != null) descriptionAchievement.text = des;
            if (imageAchievement != null)
            {
                imageAchievement.sprite = data.condition.image;
                imageAchievement.enabled = data.condition.image != null;
            }

            _sequence?.Kill();
            canvasGroup.alpha = 0;
            _sequence = DOTween.Sequence()
                .Append(canvasGroup.DOFade(1, fadeDuration).SetEase(fadeEase))
                .AppendInterval(showDuration)
                .Append(canvasGroup.DOFade(0, fadeDuration).SetEase(fadeEase))
                .AppendCallback(() =>
                {
                    IsShowing = false;
                    OnCompletedShow?.Invoke(data);
                })
                .SetUpdate(true);
        }

        private void OnDestroy()
        {
            _sequence?.Kill();
        }
    }
}
