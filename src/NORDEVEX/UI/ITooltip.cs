/*
 * Tooltip shown through a TooltipBuilder callback and an item, which can be hidden and has context
 * menu toggles.
 */
using System;

namespace NORDEVEX.UI
{
    public interface ITooltip
    {
        void ShowTooltip<T>(Action<TooltipBuilder> configureFunc, T item);
        void Hide(bool disable = false);
        void EnabledContextMenu();
        void DisableContextMenu();
    }
}
