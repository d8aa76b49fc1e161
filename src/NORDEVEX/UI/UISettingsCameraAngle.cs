/*
 * Keeps the camera-angle index in the static value, which every instance and the loader share, and
 * mirrors it in a dropdown and two step buttons. The dropdown, Next and Previous all go through
 * SetCameraAngleIndex. That method saves the index and hands the matching profile to a
 * CameraProfileManager when one exists. The option list is rebuilt, and the index clamped, on
 * Awake and whenever OnChangeLanguage fires. LoadSaveCameraAngle fills value from PlayerPrefs
 * without needing an instance.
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
    /// Picks the camera angle among the camera profiles; an option's caption is the term
    /// "UI_Settings_CameraAngle_" + the profile's name. The index is saved under "CameraAngle" and
    /// applied to the camera when one is in the scene.
    /// </summary>
    public class UISettingsCameraAngle : MonoBehaviour, IUISettingsToggleController
    {
        [SerializeField]
        private TMP_Dropdown dropdown;
        [SerializeField]
        private Button left;
        [SerializeField]
        private Button right;
        [SerializeField]
        private List<VirtualCameraProfile> profiles = new List<VirtualCameraProfile>();

        /// <summary>
        /// Raised by the language control after a language change.
        /// </summary>
        public static Action OnChangeLanguage;

        /// <summary>
        /// The saved index; 0, the first entry, when nothing is saved.
        /// </summary>
        public static int value;

        void Awake()
        {
            SetValueDropdown();
            // The delegate is static, so it would keep calling this object after destruction;
            // OnDestroy removes the handler for that reason.
            OnChangeLanguage += SetValueDropdown;
        }

        void OnDestroy()
        {
            OnChangeLanguage -= SetValueDropdown;
        }

        void OnEnable()
        {
            // Listeners are added on enable and removed on disable, so enabling the object again
            // never stacks a second copy of each handler.
            dropdown.onValueChanged.AddListener(SetCameraAngleIndex);
            left.onClick.AddListener(Previous);
            right.onClick.AddListener(Next);
        }

        void OnDisable()
        {
            dropdown.onValueChanged.RemoveListener(SetCameraAngleIndex);
            left.onClick.RemoveListener(Previous);
            right.onClick.RemoveListener(Next);
        }

        private void SetValueDropdown()
        {
            dropdown.options.Clear();
            foreach (var item in profiles)
            {
                dropdown.options.Add(new TMP_Dropdown.OptionData(TranslationUtil.GetTermTranslationSafe("UI_Settings_CameraAngle_" + item.profileName)));
            }
            // Mathf.Max keeps the upper bound at least 0, so an empty profile list clamps to 0
            // rather than -1. Example: a saved 5 with three profiles becomes 2.
            value = Mathf.Clamp(value, 0, Mathf.Max(0, profiles.Count - 1));
            // Setting the index without notifying keeps a rebuild from calling
            // SetCameraAngleIndex, which would save and reapply the camera.
            dropdown.SetValueWithoutNotify(value);
            dropdown.RefreshShownValue();
            UISettings.SetVisibleButton(value, profiles.Count, left, right);
        }

        private void SetCameraAngleIndex(int index)
        {
            value = index;
            UISettings.SetVisibleButton(value, profiles.Count, left, right);
            // The index is saved even when no CameraProfileManager is in the scene. Only applying
            // it to the camera depends on one being found.
            PlayerPrefs.SetInt("CameraAngle", value);
            var cameraProfileManager = FindObjectOfType<CameraProfileManager>();
            if (cameraProfileManager != null && value < profiles.Count)
            {
                cameraProfileManager.SetProfile(profiles[value], true);
            }
        }

        public static void LoadSaveCameraAngle()
        {
            // A missing key gives 0 and a negative saved value is raised to 0. The result is
            // written back, so the key always exists afterwards. The upper bound is only clamped
            // later, in SetValueDropdown.
            value = PlayerPrefs.HasKey("CameraAngle") ? Mathf.Max(0, PlayerPrefs.GetInt("CameraAngle")) : 0;
            PlayerPrefs.SetInt("CameraAngle", value);
        }

        public void Next()
        {
            if (value < profiles.Count - 1)
            {
                SetCameraAngleIndex(value + 1);
                // SetCameraAngleIndex does not touch the dropdown, so its caption is synced here.
                // Doing it without notify avoids running SetCameraAngleIndex a second time.
                dropdown.SetValueWithoutNotify(value);
                SoundManager.Instance.PlayUISound(GameSoundID.ClickUI);
            }
        }

        public void Previous()
        {
            if (value > 0)
            {
                SetCameraAngleIndex(value - 1);
                dropdown.SetValueWithoutNotify(value);
                SoundManager.Instance.PlayUISound(GameSoundID.ClickUI);
            }
        }

        public void Action(int indexItem)
        {
            var setting = CoreLifetimeScope.SharedContainer.Resolve<IUISettingsController>();
            // While the settings controller already has an element under control, requests for
            // other rows are ignored.
            if (setting.IsControlElement) return;
            if (transform.GetSiblingIndex() == indexItem)
            {
                setting.IsControlElement = true;
                // Submitting the dropdown opens its option list, as a pad submit would.
                dropdown.OnSubmit(null);
            }
        }
    }
}
