/*
 * Turns the inherited button list into a tab strip keyed by the enum T. Awake selects the first
 * button and wires every button's click and hover to handlers that raise OnActiveTabChanged and
 * OnTabHovered. While Focused, Update cycles tabs with the "Switch Right" and "Switch Left" inputs
 * by invoking the target button's onClick, so input-driven switching takes the same path as a
 * click.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace NORDEVEX.UI
{
    public class UIListTab<T> : UIChangeTypeItemList where T : Enum
    {
        private T activeID;
        private int activeIndex;

        public event Action<T> OnActiveTabChanged;
        public event Action<T> OnTabHovered;

        private bool focused = false;
        public bool Focused {
            get => focused;
            set{ focused = value; }
        }

        #region Unity Messages
        private void Awake()
        {
            activeIndex = 0;
            this.UnselectAllButtons();
            if (_listButton.Count > 0)
            {
                // The button type is cast through object to T, so each button's Type must be a
                // value of the enum T.
                activeID = (T)(object)_listButton[0].Type;
                _listButton[0].SelectButton(colorSelect);
                for (int i = 0; i < _listButton.Count; i++)
                {
                    var btn = _listButton[i];
                    // Copies the loop index so each listener keeps its own value instead of the
                    // final one.
                    int index = i;
                    _listButton[i].ButtonTypeItemList.onClick.AddListener(() => OnNewTabActivated(btn, index));
                    _listButton[i].OnHovered += () => OnButtonHovered(btn, index);
                }
            }
        }

        private void OnButtonHovered(UIButtonTypeItemList button, int index)
        {
            OnTabHovered?.Invoke((T)(object)button.Type);
        }

        private void OnNewTabActivated(UIButtonTypeItemList button, int index)
        {
            // Clicking the tab that is already active changes nothing and raises no event.
            if(activeIndex == index) return;
            activeID = (T)(object)button.Type;
            activeIndex = index;
            this.UpdateSelectedButton(activeID);
            OnActiveTabChanged?.Invoke(activeID);
        }

        private void Update()
        {
            if (!focused) return;

            HandleSwitchTab();
        }

        private void HandleSwitchTab()
        {
            int newSelectedID = activeIndex;

            if (UIGetInputRewired.Instance.GetButtonDown("Switch Right"))
            {
                // Wraps forward: with 3 tabs, index 2 moves to 0.
                newSelectedID = (activeIndex + 1) % _listButton.Count;
            }
            else if (UIGetInputRewired.Instance.GetButtonDown("Switch Left"))
            {
                // Wraps backward: with 3 tabs, index 0 moves to 2.
                newSelectedID = (activeIndex == 0) ? _listButton.Count - 1 : activeIndex - 1;
            }

            if (newSelectedID != activeIndex)
            {
                _listButton[newSelectedID].ButtonTypeItemList.onClick?.Invoke();
            }
        }

        #endregion
    }
}
