/*
 * Manages a fixed array of popup windows. At Start every window is hidden and the manager is
 * marked initialized. ShowPopUpWindow shows the window that matches a type. ShowPopUpConfirm first
 * registers the confirm and cancel callbacks on the separate confirm reference, then shows the
 * CONFIRMATION window and records whether one was found. IsShowing can also be set from outside.
 */
using System;
using UnityEngine;

namespace NORDEVEX
{
    public class PopUpManager : MonoBehaviour, IPopUpManager
    {
        [SerializeField] protected ConfirmPopup confirm;
        [SerializeField] protected PopupWindowBase[] windows;
        private bool initialized;
        private bool isShowing;
        public bool Initialialized => initialized;
        public bool IsShowing
        {
            get => isShowing;
            set => isShowing = value;
        }

        private void Start()
        {
            Initialize();
        }

        public void Initialize()
        {
            for (var i = 0; i < windows.Length; i++)
            {
                windows[i].Hide();
            }
            initialized = true;
            isShowing = false;
        }

        public PopupWindowBase ShowPopUpWindow(PopupType type, string message = "", string title = null, Sprite avatar = null, Action OnClick = null)
        {
            PopupWindowBase window = null;
            for (var i = 0; i < windows.Length; i++)
            {
                // The first window whose type matches is used; with no match nothing is shown and
                // null is returned.
                if (windows[i].Type == type)
                {
                    window = windows[i];
                    break;
                }
            }
            if (window == null)
            {
                Debug.LogWarning($"No popup window of type {type}");
                return null;
            }
            return window.Show(message, title, avatar, OnClick);
        }

        public PopupWindowBase ShowPopUpConfirm(string message = "", string title = null, Sprite avatar = null, Action OnConfirm = null, Action OnCancel = null)
        {
            // The callbacks are registered even when no CONFIRMATION window exists. In that case
            // null is returned and isShowing ends up false.
            confirm.GetEvent(OnConfirm, OnCancel);
            // isShowing is set here and cleared by the window's Hide when the confirmation closes.
            var window = ShowPopUpWindow(PopupType.CONFIRMATION, message, title, avatar);
            isShowing = window != null;
            return window;
        }

        public void Hide()
        {
            for (var i = 0; i < windows.Length; i++)
            {
                windows[i].Hide();
            }
        }
    }
}
