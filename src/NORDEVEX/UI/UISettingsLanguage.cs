/*
 * Lets the player pick the game language from a dropdown or left/right arrow buttons. The choice
 * is applied through I2 Localization and its name is saved in PlayerPrefs under "Language". A
 * static list of names, filled once by LoadSaveLanguage, supplies both the dropdown labels and the
 * mapping from index to name. The current index and the count are static too, so every instance
 * shares them. Each selection path runs through SetLanguageIndex, which updates the arrows,
 * switches the language, notifies other settings rows, raises a change event and saves the name.
 */
using I2.Loc;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityAtoms.BaseAtoms;
using VContainer;

namespace NORDEVEX.UI
{
    public class UISettingsLanguage : MonoBehaviour,IUISettingsToggleController
    {
        /// <summary>
        /// Only style inserted into font asset names; for example, Regular with Alegreya gives the
        /// asset name Alegreya-Regular SDF.
        /// </summary>
        public enum FontType
        {
            Regular
        }

        [SerializeField]
        private TMP_Dropdown dropdown;
        [SerializeField]
        private Button left;
        [SerializeField]
        private Button right;
        [SerializeField]
        private StringVariable _language;
        [SerializeField]
        private VoidEvent OnLanguageChange;

        /// <summary>
        /// Static, so it is built once. Its order defines the dropdown indices, and including
        /// Korean shifts every later language by one.
        /// </summary>
        static List<string> languages = new List<string>();

        /// <summary>
        /// Static, so a recreated settings row starts from the last selection instead of 0.
        /// </summary>
        private static int currentIndexLanguage = 0;
        private static int maxNumberLanguage = 0;

        private void Awake()
        {
            // Must run before the options are built, because the list is empty until it is filled.
            LoadSaveLanguage();

            dropdown.options.Clear();
            foreach (var language in languages)
            {
                var op = new TMP_Dropdown.OptionData(GetLanguageString(FontType.Regular, language));
                dropdown.options.Add(op);
            }

            // Selects the saved language without notifying, so opening the screen doesn't re-apply
            // the language or save it again.
            SettingDropDownList();
            UISettings.SetVisibleButton(currentIndexLanguage, maxNumberLanguage, left, right);
            // Hides the whole row when config turns off language control; the setup above still
            // runs either way.
            gameObject.SetActive(DataManager.Instance.GameConfig.useLanguageControl);
        }
        private void OnEnable()
        {
            dropdown.onValueChanged.AddListener(SetLanguageIndex);
            right.onClick.AddListener(Next);
            left.onClick.AddListener(Previous);
        }

        private void OnDisable()
        {
            dropdown.onValueChanged.RemoveListener(SetLanguageIndex);
            right.onClick.RemoveListener(Next);
            left.onClick.RemoveListener(Previous);
        }

        private void SettingDropDownList()
        {
            string language = PlayerPrefs.GetString("Language");
            // If no entry matches the saved name, the loop leaves both the dropdown value and
            // currentIndexLanguage unchanged.
            for (var i = 0; i < languages.Count; i++)
            {
                if (languages[i] == language)
                {
                    dropdown.SetValueWithoutNotify(i);
                    currentIndexLanguage = i;
                    return;
                }
            }
        }

        public void LoadSaveLanguage()
        {
            // Guard against appending duplicates when Awake runs again on another instance or a
            // reopened screen.
            if (!languages.Any())
            {
                languages.Add("English");
                languages.Add("Japanese");
                // Korean is added only when config allows it, in third place.
                if (DataManager.Instance.GameConfig.useLanguageKorean)
                {
                    languages.Add("Korean");
                }
                languages.Add("Russian");
                languages.Add("Simplified Chinese");
                languages.Add("Traditional Chinese");
                languages.Add("German");
                languages.Add("Vietnamese");
                languages.Add("French");
                languages.Add("Italian");
                languages.Add("Spanish");
                languages.Add("Polish");
                languages.Add("Brazil");

                // Set only on the first fill: 13 entries with Korean, 12 without.
                maxNumberLanguage = languages.Count;
            }
        }

        private void SetLanguage(string language)
        {
            // Names that LocalizationManager doesn't know are ignored here. SetLanguageIndex still
            // moves the index and saves the name.
            if (LocalizationManager.HasLanguage(language))
            {
                LocalizationManager.CurrentLanguage = language;
                _language.Value = language;
                // These static callbacks let other settings rows refresh their localized text; any
                // that are unset are skipped.
                UISettingsGraphics.OnChangeLanguage?.Invoke();
                UISettingsScreenMode.OnChangeLanguage?.Invoke();
                UISettingsCameraAngle.OnChangeLanguage?.Invoke();
                OnLanguageChange.Raise();
            }
        }

        private void SetLanguageIndex(int index)
        {
            // Reads the static list directly, so index must be in 0..Count-1; the dropdown values
            // and the arrow bounds keep it there.
            string language = languages[index];

            currentIndexLanguage = index;
            UISettings.SetVisibleButton(currentIndexLanguage, maxNumberLanguage, left, right);
            SetLanguage(language);
            PlayerPrefs.SetString("Language", language);
        }
        public void Next()
        {
            if (currentIndexLanguage < maxNumberLanguage - 1)
            {
                currentIndexLanguage++;
                SetLanguageIndex(currentIndexLanguage);
                // SetLanguageIndex was already called directly, so the dropdown is updated without
                // notify to avoid applying the language twice.
                dropdown.SetValueWithoutNotify(currentIndexLanguage);
                SoundManager.Instance.PlayUISound(GameSoundID.ClickUI);
            }
        }

        public void Previous()
        {
            if (currentIndexLanguage > 0)
            {
                currentIndexLanguage--;
                SetLanguageIndex(currentIndexLanguage);
                dropdown.SetValueWithoutNotify(currentIndexLanguage);
                SoundManager.Instance.PlayUISound(GameSoundID.ClickUI);
            }
        }

        public void Action(int indexItem)
        {
            // Resolved from the shared container on every call. Nothing happens if some element
            // already holds control. Otherwise only the row whose sibling position equals
            // indexItem takes control and opens its dropdown.
            var setting = CoreLifetimeScope.SharedContainer.Resolve<IUISettingsController>();
            if (setting.IsControlElement) return;
            if (transform.GetSiblingIndex() == indexItem)
            {
                setting.IsControlElement = true;
                // Submitting with null event data opens the dropdown list as a keyboard or gamepad
                // submit would.
                dropdown.OnSubmit(null);
            }
        }

        private string GetLanguageString(FontType type, string language)
        {
            // A name without a case below is returned unchanged as plain text.
            string strOut = language;

            switch (language)
            {
                case "English":
                    // Each label is the language's own name set in a font that can render it;
                    // English with Regular uses Alegreya-Regular SDF.
                    strOut = string.Format("<font=\"Alegreya-{0} SDF\">English</font>", type);
                    break;
                case "Japanese":
                    strOut = string.Format("<font=\"NotoSansMonoCJKtc-{0} SDF\">日本語</font>", type);
                    break;
                case "Korean":
                    strOut = string.Format("<font=\"BKK_{0} SDF\">한국어</font>", type);
                    break;
                case "Russian":
                    strOut = string.Format("<font=\"PTSerif-{0} SDF\">Русский язык</font>", type);
                    break;
                case "Simplified Chinese":
                    strOut = string.Format("<font=\"NotoSansSC-{0} SDF\">简体中文</font>", type);
                    break;
                case "Traditional Chinese":
                    strOut = string.Format("<font=\"NotoSansCJKtc-{0} SDF\">繁體中文</font>", type);
                    break;
                case "German":
                    strOut = string.Format("<font=\"Alegreya-{0} SDF\">Deutsch</font>", type);
                    break;
                case "Vietnamese":
                    strOut = string.Format("<font=\"Alegreya-{0} SDF\">Tiếng Việt</font>", type);
                    break;
                case "French":
                    strOut = string.Format("<font=\"Alegreya-{0} SDF\">Français</font>", type);
                    break;
                case "Italian":
                    strOut = string.Format("<font=\"Alegreya-{0} SDF\">Italiano</font>", type);
                    break;
                case "Spanish":
                    strOut = string.Format("<font=\"Alegreya-{0} SDF\">Español</font>", type);
                    break;
                case "Polish":
                    strOut = string.Format("<font=\"Alegreya-{0} SDF\">Polski</font>", type);
                    break;
                case "Brazil":
                    strOut = string.Format("<font=\"Alegreya-{0} SDF\">Português do Brasil</font>", type);
                    break;
            }

            return strOut;
        }
    }
}
