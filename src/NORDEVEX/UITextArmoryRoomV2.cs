using DG.Tweening;
using TMPro;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// The armory room prompt: the entrance prompt with its own localized text.
    /// </summary>
    public class UITextArmoryRoomV2 : global::UiEntranceFloor
    {
        [SerializeField] private TextMeshProUGUI text;

        /// <summary>
        /// Shows the prompt with the text of term; without useTween it appears at once.
        /// </summary>
        public void Show(bool useTween, string term)
        {
            if (text != null) text.text = TranslationUtil.GetTermTranslationSafe(term);
            ShowAnimation();
            if (!useTween) _fadeTween?.Complete();
        }
    }
}
