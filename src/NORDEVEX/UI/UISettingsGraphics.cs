/*
 * Keeps the selected quality level in the static value and mirrors it in a dropdown and two step
 * buttons. The dropdown, Next and Previous all go through SetQualityIndex, which calls Apply to
 * set the engine's quality level and save it. The option list is rebuilt, and the level clamped to
 * qualityNames, on Awake and whenever OnChangeLanguage fires. LoadSaveGraphics reads the saved
 * level and applies it without needing an instance.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VContainer;

namespace NORDEVEX.UI
{
    /// <summary>
    /// Picks the quality level. Option i is quality level i; its caption is the term
    /// "UI_Settings_Graphics_" + its name. The level is saved under "Graphics".
    /// </summary>
    public class UISettingsGraphics : MonoBehaviour, IUISettingsToggleController
    {
        [SerializeField]
        private TMP_Dropdown dropdown;
        [SerializeField]
        private Button left;
        [SerializeField]
        private Button right;
        [SerializeField]
        private List<string> qualityNames = new List<string>() { "Low", "Medium", "High" };

        /// <summary>
        /// Raised by the language control after a language change.
        /// </summary>
        public static Action OnChangeLanguage;

        /// <summary>
        /// The saved level; 0, the first entry, when nothing is saved.
        /// </summary>
        public static int value;

        void Awake()
        {
            SetValueDropdown();
            // The delegate is static, so OnDestroy must remove this handler or it would keep
            // calling a destroyed object.
            OnChangeLanguage += SetValueDropdown;
        }

        void OnDestroy()
        {
            OnChangeLanguage -= SetValueDropdown;
        }

        void OnEnable()
        {
            // Added on enable and removed on disable, so each handler is attached only once
            // however often the object is toggled.
            dropdown.onValueChanged.AddListener(SetQualityIndex);
            left.onClick.AddListener(Previous);
            right.onClick.AddListener(Next);
        }

        void OnDisable()
        {
            dropdown.onValueChanged.RemoveListener(SetQualityIndex);
            left.onClick.RemoveListener(Previous);
            right.onClick.RemoveListener(Next);
        }

        private void SetValueDropdown()
        {
            dropdown.options.Clear();
            foreach (var item in qualityNames)
            {
                dropdown.options.Add(new TMP_Dropdown.OptionData(TranslationUtil.GetTermTranslationSafe("UI_Settings_Graphics_" + item)));
            }
            // Max(0, ...) keeps an empty name list from giving an upper bound of -1. Example: a
            // level of 4 with three names becomes 2.
            value = Mathf.Clamp(value, 0, Mathf.Max(0, qualityNames.Count - 1));
            // Setting without notify keeps a rebuild from calling SetQualityIndex and reapplying
            // the quality level.
            dropdown.SetValueWithoutNotify(value);
            dropdown.RefreshShownValue();
            UISettings.SetVisibleButton(value, qualityNames.Count, left, right);
        }

        private void SetQualityIndex(int index)
        {
            value = index;
            UISettings.SetVisibleButton(value, qualityNames.Count, left, right);
            Apply();
        }

        private static void Apply()
        {
            // The second argument asks the engine to apply expensive changes too, not only the
            // cheap settings.
            QualitySettings.SetQualityLevel(value, true);
            PlayerPrefs.SetInt("Graphics", value);
        }

        public static void LoadSaveGraphics()
        {
            // A missing key or negative saved value gives 0. Apply then sets the engine level and
            // writes the key back, so it exists afterwards.
            value = PlayerPrefs.HasKey("Graphics") ? Mathf.Max(0, PlayerPrefs.GetInt("Graphics")) : 0;
            Apply();
        }

        public void Next()
        {
            if (value < qualityNames.Count - 1)
            {
                SetQualityIndex(value + 1);
                // SetQualityIndex leaves the dropdown alone, so its caption is synced here without
                // notify to avoid a second SetQualityIndex call.
                dropdown.SetValueWithoutNotify(value);
                SoundManager.Instance.PlayUISound(GameSoundID.ClickUI);
            }
        }

        public void Previous()
        {
            if (value > 0)
            {
                SetQualityIndex(value - 1);
                dropdown.SetValueWithoutNotify(value);
                SoundManager.Instance.PlayUISound(GameSoundID.ClickUI);
            }
        }

        public void Action(int indexItem)
        {
            var setting = CoreLifetimeScope.SharedContainer.Resolve<IUISettingsController>();
            // While another element is already under control, this row ignores the request.
            if (setting.IsControlElement) return;
            if (transform.GetSiblingIndex() == indexItem)
            {
                setting.IsControlElement = true;
                // Submitting the dropdown opens its option list.
                dropdown.OnSubmit(null);
            }
        }
    }
}
