using UnityEngine;

namespace NORDEVEX.UI
{
    /// <summary>
    /// A button's two highlight frames: one the screen turns on while the inventory highlights its
    /// navigable buttons, one for the button the controller has selected.
    /// </summary>
    public class CustomHighlight : MonoBehaviour
    {
        [SerializeField] private GameObject highlight;
        [SerializeField] private GameObject controllerHighlight;

        public void UpdateHighlight(bool isHighlight)
        {
            if (highlight != null) highlight.SetActive(isHighlight);
        }

        public void UpdateHighlightController(bool isHighlight)
        {
            if (controllerHighlight != null) controllerHighlight.SetActive(isHighlight);
        }
    }
}
