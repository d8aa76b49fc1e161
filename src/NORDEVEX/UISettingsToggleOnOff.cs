/*
 * Shows textOn while the toggle is on and textOff while it is off, and syncs them when enabled and
 * on every value change.
 */
using DuloGames.UI;
using UnityEngine;

namespace NORDEVEX
{
    public class UISettingsToggleOnOff : UIToggle_OnOff
    {
        [Header("Text On Off")] [SerializeField]
        private GameObject textOn;

        [SerializeField] private GameObject textOff;

        protected void OnEnable()
        {
            toggle.onValueChanged.AddListener(OnTextChange);
            OnTextChange(toggle.isOn);
            base.OnEnable();
        }

        public void OnTextChange(bool state)
        {
            if (textOff == null || textOn == null)
            {
                // If either object is missing, both are left unchanged and only an error is
                // logged.
                Debug.LogError(" textOn or textOff is null");
                return;
            }

            textOn.SetActive(state ? true : false);
            textOff.SetActive(state ? false : true);
        }
    }
}
