/*
 * Shows one hint button per list entry. Buttons are created from buttonPrefab only when the pool
 * is too small and are never destroyed. A later, shorter list just deactivates the extra buttons
 * and reuses them.
 */
using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX.UI
{
    /// <summary>
    /// The controller hint bar: one UIButtonController per hint, reused between calls.
    /// </summary>
    public class UIController : MonoBehaviour
    {
        [SerializeField] private UIButtonController buttonPrefab;
        [SerializeField] private Transform container;

        private readonly List<UIButtonController> _buttons = new List<UIButtonController>();

        public void Show(List<UIControllerTypeButton> listTypeButton)
        {
            gameObject.SetActive(true);
            var parent = container != null ? container : transform;
            while (_buttons.Count < listTypeButton.Count)
            {
                _buttons.Add(Instantiate(buttonPrefab, parent));
            }

            for (var i = 0; i < _buttons.Count; i++)
            {
                // Example: with five pooled buttons and a list of three, indices 3 and 4 are
                // deactivated and keep their old text until they are shown again.
                var active = i < listTypeButton.Count;
                _buttons[i].gameObject.SetActive(active);
                if (!active) continue;

                var typeButton = listTypeButton[i];
                _buttons[i].SetText(typeButton.type);
                // Only the first sprite is used. An entry with a null or empty sprite list keeps
                // whatever image that pooled button last showed.
                if (typeButton.sprites != null && typeButton.sprites.Count > 0)
                {
                    _buttons[i].SetSpriteForImage(typeButton.sprites[0].sprite);
                }
            }
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
