/*
 * Maps a toggle onto QualitySettings.vSyncCount, 0 for off and 1 for on, and saves the count in
 * PlayerPrefs under "vsync". LoadSaveVsync restores the count, defaulting to 1 and saving that
 * when no key exists. SetVisible hides the row while the FPS limit is enabled, forcing vsync off
 * first, and shows it otherwise.
 */
using UnityEngine;
using UnityEngine.UI;

namespace NORDEVEX.UI
{
    public class UISettingsVSync : MonoBehaviour,IUISettingsToggleController
    {
        [SerializeField]
        private Toggle toglle;

        private void Awake()
        {
            // Any nonzero count, such as a stored 2, reads as on.
            toglle.isOn = QualitySettings.vSyncCount == 0 ? false : true;
        }
        private void OnEnable()
        {
            toglle.onValueChanged.AddListener(SetVsync);
        }
        private void OnDisable()
        {
            toglle.onValueChanged.RemoveListener(SetVsync);
        }

        private void SetVsync(bool isOn)
        {
            QualitySettings.vSyncCount = isOn == false ? 0 : 1;
            SoundManager.Instance.PlayUISound(GameSoundID.ClickUI);
            PlayerPrefs.SetInt("vsync", QualitySettings.vSyncCount);
        }

        public static void LoadSaveVsync()
        {
            if (PlayerPrefs.HasKey("vsync"))
            {
                QualitySettings.vSyncCount = PlayerPrefs.GetInt("vsync");
            }
            else
            {
                QualitySettings.vSyncCount = 1;
                PlayerPrefs.SetInt("vsync", 1);
            }
        }

        public void SetVisible()
        {
            if (UISettingsLimitFPS.enable)
            {
                Hide();
            }
            else
            {
                Show();
            }
        }

        public void Show()
        {
            // Calls SetVsync directly: any nonzero count becomes 1, the click sound plays and the
            // count is saved, while the toggle is left as it is.
            SetVsync(QualitySettings.vSyncCount == 0 ? false : true);
            gameObject.SetActive(true);
            
        }

        public void Hide()
        {
            // While enabled, switching the toggle off already fires SetVsync through the listener.
            // The explicit call makes sure vsync is turned off and saved even when the toggle was
            // already off.
            toglle.isOn = false;
            SetVsync(toglle.isOn);

            gameObject.SetActive(false);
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
