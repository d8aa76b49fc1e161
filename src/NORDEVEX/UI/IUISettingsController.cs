/*
 * Contract for a settings screen: a control flag, tab switching with optional tween, item refresh
 * and Back hover.
 */
using NORDEVEX.FSM;

namespace NORDEVEX.UI
{
    public interface IUISettingsController
    {
        bool IsControlElement { get; set; }
        void SwitchTab(UISettingScreenTabID tabID, bool useTween);
        void UpdateItemInTab();
        void UpdateCurrentItemsInTab();
        void OnHoverButtonBack();
    }
}
