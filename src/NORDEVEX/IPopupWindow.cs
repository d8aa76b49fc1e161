/*
 * One popup window of a given PopupType, shown with optional text, an avatar and a click callback.
 */
using UnityEngine;

namespace NORDEVEX
{
    public interface IPopupWindow
    {
        PopupType Type { get; }
        PopupWindowBase Show(string message = "",string title = null,Sprite avatar = null, System.Action OnClickPopup = null);
        void Hide();
    }
}
