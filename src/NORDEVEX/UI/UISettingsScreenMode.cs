/*
 * Builds a screen-mode dropdown from the mode list held by a shared screen settings manager,
 * localizing each option and the caption, and stores the chosen mode name in a string variable.
 * Options are rebuilt in Start, when the manager reports a monitor change, and when the language
 * row raises OnChangeLanguage. Dropdown changes and the Next and Previous arrows all go through
 * SetScreenModeIndex, which keeps the index, the stored value and arrow visibility together.
 * Action opens the dropdown when this row's sibling index is submitted and no control element is
 * already open.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityAtoms.BaseAtoms;
using VContainer;

namespace NORDEVEX.UI
{
    public class UISettingsScreenMode : MonoBehaviour,IUISettingsToggleController
    {
        [SerializeField]
        private TMP_Dropdown dropdown;
        [SerializeField]
        private Button left;
        [SerializeField]
        private Button right;
        [SerializeField]
        private StringVariable screenMode;

        /// <summary>
        /// Tracks the selected option; Next and Previous keep it within 0 to maxNumberScreenMode -
        /// 1.
        /// </summary>
        private int currentIndexScreenMode = 0;
        /// <summary>
        /// Zero until SetValueDropdown runs with modes, so until then both arrow handlers do
        /// nothing.
        /// </summary>
        private int maxNumberScreenMode = 0;

        private IScreenSettingsManager _screenSettingsManager;

        /// <summary>
        /// Static and shared by all instances; raised by the language control after a language
        /// change.
        /// </summary>
        public static Action OnChangeLanguage;

        void Awake()
        {
            _screenSettingsManager = CoreLifetimeScope.SharedContainer.Resolve<IScreenSettingsManager>();
            // Subscribed in Awake and removed only in OnDestroy, so monitor changes rebuild the
            // options even while this row is disabled.
            _screenSettingsManager.OnMonitorChange += SetValueDropdown;
        }

        void Start()
        {
            SetValueDropdown();
        }
        void OnEnable()
        {
            dropdown.onValueChanged.AddListener(SetScreenModeIndex);

            left.onClick.AddListener(Previous);
            right.onClick.AddListener(Next);
            // Removes first so re-enabling does not add duplicates.
            OnChangeLanguage -= SetValueDropdown;
            OnChangeLanguage += SetValueDropdown;
        }

        void OnDisable()
        {
            // OnChangeLanguage stays subscribed here and is dropped in OnDestroy, so a disabled
            // row still rebuilds after a language change.
            dropdown.onValueChanged.RemoveListener(SetScreenModeIndex);

            left.onClick.RemoveListener(Previous);
            right.onClick.RemoveListener(Next);
        }

        private void SetValueDropdown()
        {
            // With no modes the dropdown keeps its old options and index.
            if (_screenSettingsManager.ScreenModeList.Count <= 0) return;
            dropdown.options.Clear();
            foreach (var item in _screenSettingsManager.ScreenModeList)
            {
                // Term key is the prefix plus the mode name, e.g. a mode "Windowed" gives
                // "UI_Settings_Screen_Windowed".
                var option = new TMP_Dropdown.OptionData(TranslationUtil.GetTermTranslationSafe("UI_Settings_Screen_" + item));
                dropdown.options.Add(option);
            }

            // A saved mode not in the list gives -1 from IndexOf, clamped to 0.
            currentIndexScreenMode = Mathf.Max(0, _screenSettingsManager.ScreenModeList.IndexOf(screenMode.Value));
            maxNumberScreenMode = _screenSettingsManager.ScreenModeList.Count;
            UISettings.SetVisibleButton(currentIndexScreenMode, maxNumberScreenMode, left, right);
            SettingDropDownList();
        }
        private void SettingDropDownList()
        {
            var screenModel = screenMode.Value;
            // The caption carries a Localize component; setting its term keeps the caption text
            // right after a language change.
            var list = dropdown.captionText.GetComponent<I2.Loc.Localize>();

            foreach (var item in _screenSettingsManager.ScreenModeList)
            {
                if (item == screenModel)
                {
                    string localKey = "UI_Settings_Screen_" + screenModel;
                    list.SetTerm(localKey);
                    // Same index as the matching loop item, looked up again by name.
                    dropdown.SetValueWithoutNotify(_screenSettingsManager.ScreenModeList.IndexOf(screenModel));
                    return;
                }
            }

            // Unknown saved mode falls back to the first mode, so the list must be non-empty here.
            string defaultLocalKey = "UI_Settings_Screen_" + _screenSettingsManager.ScreenModeList[0];
            list.SetTerm(defaultLocalKey);
            dropdown.SetValueWithoutNotify(0);
        }

        private void SetScreenModeIndex(int index)
        {
            // Stores the mode name, not the index, so saved values survive a reordered list.
            string value = _screenSettingsManager.ScreenModeList[index];
            currentIndexScreenMode = index;
            // Only the variable is set here; this row applies nothing itself and saves nothing.
            screenMode.Value = value;
            UISettings.SetVisibleButton(currentIndexScreenMode, maxNumberScreenMode, left, right);
        }
        public void Next()
        {
            // At the last mode the call does nothing and plays no sound.
            if (currentIndexScreenMode < maxNumberScreenMode - 1)
            {
                currentIndexScreenMode++;
                SetScreenModeIndex(currentIndexScreenMode);
                dropdown.SetValueWithoutNotify(currentIndexScreenMode);
                SoundManager.Instance.PlayUISound(GameSoundID.ClickUI);
            }
        }

        public void Previous()
        {
            if (currentIndexScreenMode > 0)
            {
                currentIndexScreenMode--;
                SetScreenModeIndex(currentIndexScreenMode);
                dropdown.SetValueWithoutNotify(currentIndexScreenMode);
                SoundManager.Instance.PlayUISound(GameSoundID.ClickUI);
            }
        }

        public void Action(int indexItem)
        {
            // Resolved on every call rather than cached.
            var setting = CoreLifetimeScope.SharedContainer.Resolve<IUISettingsController>();
            if (setting.IsControlElement) return;
            if (transform.GetSiblingIndex() == indexItem)
            {
                setting.IsControlElement = true;
                dropdown.OnSubmit(null);
            }
        }

        void OnDestroy()
        {
            _screenSettingsManager.OnMonitorChange -= SetValueDropdown;
            // The event is static, so without this removal a destroyed row would still be called
            // on language changes.
            OnChangeLanguage -= SetValueDropdown;
        }
    }
}
