using UnityEngine;
using UnityEngine.UI;
using VContainer;

namespace NORDEVEX.UI
{
    /// <summary>
    /// Turns the frame-rate cap on or off. The cap's value is set by the UISettingsLimitFPS row,
    /// which is shown only while the cap is on; VSync is shown only while it is off.
    /// </summary>
    public class UISettingsFrameRateCap : MonoBehaviour, IUISettingsToggleController
    {
        [SerializeField]
        private Toggle toglle;
        [SerializeField]
        private UISettingsLimitFPS limitFPS;
        [SerializeField]
        private UISettingsVSync vSync;

        const int DefaultFrameRate = 60;

        private void Awake()
        {
            toglle.isOn = UISettingsLimitFPS.enable;
        }

        private void OnEnable()
        {
            toglle.onValueChanged.AddListener(SetFrameRateCap);
            UpdateRows();
        }

        private void OnDisable()
        {
            toglle.onValueChanged.RemoveListener(SetFrameRateCap);
        }

        private void SetFrameRateCap(bool isOn)
        {
            UISettingsLimitFPS.enable = isOn;
            Apply();
            SoundManager.Instance.PlayUISound(GameSoundID.ClickUI);
            UpdateRows();
            CoreLifetimeScope.SharedContainer.Resolve<IUISettingsController>().UpdateCurrentItemsInTab();
        }

        private void UpdateRows()
        {
            if (limitFPS != null) limitFPS.SetVisible();
            if (vSync != null) vSync.SetVisible();
        }

        /// <summary>
        /// Applies the cap (-1 is the platform default rate) and saves it.
        /// </summary>
        private static void Apply()
        {
            Application.targetFrameRate = UISettingsLimitFPS.enable ? UISettingsLimitFPS.value : -1;
            PlayerPrefs.SetString("FrameRateCap", JsonUtility.ToJson(new DataFPS(UISettingsLimitFPS.enable, UISettingsLimitFPS.value)));
        }

        /// <summary>
        /// With no saved (or an unreadable) key the cap is off at 60 and is written at once.
        /// </summary>
        public static void LoadSaveFrameRateCap()
        {
            UISettingsLimitFPS.enable = false;
            UISettingsLimitFPS.value = DefaultFrameRate;
            if (PlayerPrefs.HasKey("FrameRateCap"))
            {
                try
                {
                    var data = JsonUtility.FromJson<DataFPS>(PlayerPrefs.GetString("FrameRateCap"));
                    UISettingsLimitFPS.enable = data.enable;
                    UISettingsLimitFPS.value = data.value > 0 ? data.value : DefaultFrameRate;
                }
                catch
                {
                    Debug.Log("FrameRateCap unreadable, reset");
                }
            }
            Apply();
        }

        public void Next()
        {
            if (!toglle.isOn)
            {
                toglle.isOn = true;
            }
        }

        public void Previous()
        {
            if (toglle.isOn)
            {
                toglle.isOn = false;
            }
        }

        public void Action(int indexItem)
        {
            toglle.isOn = !toglle.isOn;
        }
    }
}
