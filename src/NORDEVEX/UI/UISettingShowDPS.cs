/*
 * Mirrors an integer show-DPS flag, 1 for on and 0 for off, into a UI toggle. It writes player
 * changes back to both the shared IntVariable and PlayerPrefs under "ShowDPS". Next, Previous and
 * Action only set toggle.isOn, and they reach SetShowDPS through the listener that is attached
 * while the component is enabled.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityAtoms.BaseAtoms;

namespace NORDEVEX.UI
{
    public class UISettingShowDPS : MonoBehaviour,IUISettingsToggleController
    {
        [SerializeField]
        private Toggle toggle;
        [SerializeField]
        private IntVariable _onShowDPS;

        private void Awake()
        {
            Debug.Log("UISettingShowDPS isOn " + _onShowDPS.Value);
            // Any value other than 1 shows the toggle off. This runs before OnEnable attaches the
            // listener, so initialising it plays no sound and saves nothing.
            toggle.isOn = _onShowDPS.Value == 1 ? true : false;
        }

        private void OnEnable()
        {
            toggle.onValueChanged.AddListener(SetShowDPS);
        }

        private void OnDisable()
        {
            toggle.onValueChanged.RemoveListener(SetShowDPS);
        }

        private void SetShowDPS(bool isOn)
        {
            SoundManager.Instance.PlayUISound(GameSoundID.ClickUI);

            int value = isOn ? 1 : 0;
            _onShowDPS.Value = value;
            PlayerPrefs.SetInt("ShowDPS", value);
        }

        public void Action(int indexItem)
        {
            toggle.isOn = !toggle.isOn;
        }

        public void Next()
        {
            if (!toggle.isOn)
            {
                toggle.isOn = true;
            }
        }

        public void Previous()
        {
            if (toggle.isOn)
            {
                toggle.isOn = false;
            }
        }
    }
}
