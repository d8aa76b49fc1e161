using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;

namespace NORDEVEX.UI
{
    /// <summary>
    /// The credits panel of the main menu. On first show it lists the CreditsManifest: a title per
    /// section (term "UI_Credits_" + the category) and a line per member; translators read
    /// "name (language)". Every show translates the titles again, in the language then in use. It
    /// then scrolls the list up until Hide.
    /// </summary>
    public class UICredits : MonoBehaviour
    {
        [SerializeField] private CreditsManifest creditsManifest;
        [SerializeField] private CanvasGroup canvasGroup;
        [SerializeField] private RectTransform content;
        [SerializeField] private TextMeshProUGUI titlePrefab;
        [SerializeField] private TextMeshProUGUI memberPrefab;
        [SerializeField] private float fadeDuration = 0.3f;
        [SerializeField] private float scrollSpeed = 60f;

        private bool _built;
        private readonly List<(TextMeshProUGUI text, TypeCredits type)> _titles = new List<(TextMeshProUGUI, TypeCredits)>();
        private bool _isShowing;
        private Vector2 _startPosition;
        private Tween _tween;

        public bool IsShowing => _isShowing;

        public void Show()
        {
            if (_isShowing) return;
            _isShowing = true;
            Build();
            content.anchoredPosition = _startPosition;
            canvasGroup.alpha = 0;
            gameObject.SetActive(true);
            _tween?.Kill();
            _tween = canvasGroup.DOFade(1, fadeDuration).SetUpdate(true);
        }

        /// <summary>
        /// useTween fades the panel out before it is turned off; otherwise it goes at once.
        /// </summary>
        public void Hide(bool useTween)
        {
            if (!_isShowing) return;
            _isShowing = false;
            _tween?.Kill();
            if (useTween && gameObject.activeInHierarchy)
            {
                _tween = canvasGroup.DOFade(0, fadeDuration).SetUpdate(true).OnComplete(() => gameObject.SetActive(false));
            }
            else
            {
                canvasGroup.alpha = 0;
                gameObject.SetActive(false);
            }
        }

        private void Update()
        {
            if (!_isShowing) return;
            content.anchoredPosition += Vector2.up * scrollSpeed * Time.unscaledDeltaTime;
        }

        private void Build()
        {
            if (!_built) BuildList();
            foreach (var (text, type) in _titles)
            {
                text.text = TranslationUtil.GetTermTranslationSafe("UI_Credits_" + type, type.ToString());
            }
        }

        private void BuildList()
        {
            _built = true;
            _startPosition = content.anchoredPosition;
            if (creditsManifest == null) return;
            foreach (var details in creditsManifest.list)
            {
                _titles.Add((Instantiate(titlePrefab, content), details.typeCredits));
                foreach (var member in details.members)
                {
                    Instantiate(memberPrefab, content).text = member;
                }
                foreach (var member in details.translationMembers)
                {
                    Instantiate(memberPrefab, content).text = $"{member.nameMember} ({member.GetString()})";
                }
            }
        }
    }
}
