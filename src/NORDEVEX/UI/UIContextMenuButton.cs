using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace NORDEVEX.UI
{
    /// <summary>
    /// One entry of the item context menu: a label, a selection frame for controller navigation
    /// and the action it runs. EmitOnClick runs the action the way a click would and tells
    /// whether it ran.
    /// </summary>
    public class UIContextMenuButton : MonoBehaviour
    {
        [SerializeField] private Button button;
        [SerializeField] private TextMeshProUGUI text;
        [SerializeField] private GameObject selectedFrame;

        private Action _action;
        private bool _enabled;

        public Button Button => button;

        public void Setup(string label, bool enabled, Action action)
        {
            text.text = label;
            _enabled = enabled;
            _action = action;
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(() => EmitOnClick());
            button.interactable = enabled;
        }

        public bool EmitOnClick()
        {
            if (!_enabled || !button.interactable || _action == null) return false;
            _action.Invoke();
            return true;
        }

        public void SetInteractable(bool interactable)
        {
            button.interactable = interactable && _enabled;
        }

        public void SetSelected(bool isSelected)
        {
            if (selectedFrame != null) selectedFrame.SetActive(isSelected);
        }
    }
}
