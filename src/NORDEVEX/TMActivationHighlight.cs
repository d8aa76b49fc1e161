/*
 * Swaps a TextMeshPro label between two colors as the pointer enters and leaves this UI element;
 * the default color is not applied until the first exit.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;

namespace NORDEVEX
{
    public class TMActivationHighlight : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField] private TextMeshProUGUI targetText;
        [SerializeField] private Color defaultColor;
        [SerializeField] private Color highlightColor;

        public void OnPointerEnter(PointerEventData eventData)
        {
            targetText.color = highlightColor;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            targetText.color = defaultColor;
        }
    }
}
