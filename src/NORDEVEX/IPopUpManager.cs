/*
 * Popup manager contract: Initialize, show a message window or a confirm window and return its
 * PopupWindowBase, Hide, and a read-write IsShowing flag.
 */
using System;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace NORDEVEX
{
    public interface IPopUpManager
    {
        void Initialize();
        PopupWindowBase ShowPopUpWindow(PopupType type, string message = "", string title = null, Sprite avatar = null, Action OnClickPopup = null);
        PopupWindowBase ShowPopUpConfirm(string message = "", string title = null, Sprite avatar = null, Action OnConfirm = null, Action Cancel = null);
        void Hide();
        bool IsShowing { get; set; }
    }
}
