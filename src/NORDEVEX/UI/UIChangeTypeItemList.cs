/*
 * Keeps a group of UIButtonTypeItemList tabs in step so that only the button matching a chosen
 * enum value looks selected and hovered. Matching converts the enum to int, the same way each
 * button exposes its type.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using VContainer;
using VContainer.Unity;

namespace NORDEVEX.UI
{
    public class UIChangeTypeItemList : MonoBehaviour
    {
        [SerializeField] protected List<UIButtonTypeItemList> _listButton;
        [SerializeField] protected Color colorUnSelect;
        [SerializeField] protected Color colorSelect;

        protected void UnselectAllButtons()
        {
            foreach (var bt in _listButton)
            {
                bt.SelectButton(colorUnSelect);
            }
        }

        /// <summary>
        /// The match uses the cast (int)(object)type, which needs an int-backed enum and throws
        /// InvalidCastException for other backing types. The matching button hovers, so it plays
        /// the hover sound, and every button raises OnHovered.
        /// </summary>
        public void UpdateSelectedButton<T>(T type) where T : Enum
        {
            if (_listButton.Count <= 0)
            {
                return;
            }

            foreach (var bt in _listButton)
            {
                if (bt.Type == (int)(object)type)
                {
                    bt.SelectButton(colorSelect);
                    bt.HoverButton(true);
                }
                else
                {
                    bt.SelectButton(colorUnSelect);
                    bt.HoverButton(false);
                }
            }
        }

        public void HideHoverAllButton()
        {
            if (_listButton.Count <= 0)
            {
                return;
            }

            foreach (var bt in _listButton)
            {
                bt.HoverButton(false);
            }
        }


        /// <summary>
        /// This returns null when no button has that type.
        /// </summary>
        public UIButtonTypeItemList GetButton<T>(T type) where T : Enum
        {
            return _listButton.Find(btn => btn.Type == (int) (object) type);
        }
    }
}
