using System;
using UnityEngine;
using UnityEngine.UI;

namespace NORDEVEX
{
    /// <summary>
    /// The round unlock button shown under the selected armory item: visible while a locked item
    /// is selected, pressable only when its requirement is met.
    /// </summary>
    public class ArmoryItemRoundButton : MonoBehaviour
    {
        [SerializeField] private Button button;

        public event Action OnClick;

        private void Awake()
        {
            button.onClick.AddListener(() => OnClick?.Invoke());
        }

        public void Show(bool interactable)
        {
            gameObject.SetActive(true);
            button.interactable = interactable;
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
