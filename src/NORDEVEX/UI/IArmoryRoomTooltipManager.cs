/*
 * Armory tooltip state: fetches the ITooltip and exposes showing, lock, mouse-enter and delay
 * values, the current item and the grid controller.
 */
using NORDEVEX.UI;
using UnityEngine;

namespace NORDEVEX.UI
{
    public interface IArmoryRoomTooltipManager
    {
        ITooltip GetTooltip();
        bool IsShowingTooltip { get; set; }
        bool LockTooltip { get; set; }
        ArmoryPlaceItem CurrentItemData { get; set; }
        ArmoryGridItemController ArmoryGridItemController { get; }
        float DelayShow { get; set; }
        bool MouseEnter { get; set; }
    }
}
