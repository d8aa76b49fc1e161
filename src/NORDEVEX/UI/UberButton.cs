/*
 * Pairs a Button with its label. The serialized references are optional and are looked up on first
 * access when left empty.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace NORDEVEX.UI
{
    /// <summary>
    /// A Button together with its label, so screens can set both through one field.
    /// </summary>
    public class UberButton : MonoBehaviour
    {
        [SerializeField] private Button button;
        [SerializeField] private TextMeshProUGUI text;

        public Button Button
        {
            get
            {
                // The lookup result is stored in the field, so it runs only until a Button is
                // found.
                if (button == null) button = GetComponent<Button>();
                return button;
            }
        }

        public TextMeshProUGUI Text
        {
            get
            {
                // Searches children, including inactive ones, and the found label is kept for
                // later reads.
                if (text == null) text = GetComponentInChildren<TextMeshProUGUI>(true);
                return text;
            }
        }

        public bool IsInteractable
        {
            get => Button.interactable;
            set => Button.interactable = value;
        }
    }
}
