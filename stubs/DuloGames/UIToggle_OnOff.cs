// Stand-in for DuloGames.UI.UIToggle_OnOff (DuloGames UI kit): follows the Toggle on the same GameObject; the on/off art swap is not drawn.
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace DuloGames.UI
{
    [RequireComponent(typeof(Toggle))]
    public class UIToggle_OnOff : MonoBehaviour, IEventSystemHandler
    {
        public Toggle toggle => gameObject.GetComponent<Toggle>();

        protected void OnEnable()
        {
            toggle.onValueChanged.AddListener(OnValueChanged);
            OnValueChanged(toggle.isOn);
        }

        protected void OnDisable() => toggle.onValueChanged.RemoveListener(OnValueChanged);

        public void OnValueChanged(bool state) { }
    }
}
