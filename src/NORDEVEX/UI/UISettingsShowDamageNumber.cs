/*
 * Binds a toggle to the static CastingSystem.showDamageNumber flag and saves it in PlayerPrefs as
 * 1 or 0 under "ShowDamageNumber". The static LoadSaveShowDamageNumber restores the flag, turning
 * it on and saving that default when no key exists. Awake only reads the flag, so the loader must
 * run first for the saved value to appear.
 */
using UnityEngine;
using UnityEngine.UI;

namespace NORDEVEX.UI
{
    public class UISettingsShowDamageNumber : MonoBehaviour, IUISettingsToggleController
    {
        [SerializeField]
        private Toggle toglle;

        private void Awake()
        {
            toglle.isOn = CastingSystem.showDamageNumber;
        }

        private void OnEnable()
        {
            toglle.onValueChanged.AddListener(SetShowDamageNumber);
        }
        private void OnDisable()
        {
            toglle.onValueChanged.RemoveListener(SetShowDamageNumber);
        }

        private void SetShowDamageNumber(bool isOn)
        {
            CastingSystem.showDamageNumber = isOn;
            SoundManager.Instance.PlayUISound(GameSoundID.ClickUI);
            PlayerPrefs.SetInt("ShowDamageNumber", isOn ? 1 : 0);
        }

        public static void LoadSaveShowDamageNumber()
        {
            if (PlayerPrefs.HasKey("ShowDamageNumber"))
            {
                // Any stored value other than 1 counts as off.
                CastingSystem.showDamageNumber = PlayerPrefs.GetInt("ShowDamageNumber") == 1;
            }
            else
            {
                CastingSystem.showDamageNumber = true;
                PlayerPrefs.SetInt("ShowDamageNumber", 1);
            }
        }
        public void Next()
        {
            // Next only switches on and Previous only off, so each fires the change handler at
            // most once.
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
