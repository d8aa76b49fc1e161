/*
 * Level-up flow: check CanBeginLevelUp, call BeginLevelUp with points and a grid, and observe the
 * begin and finish events.
 */
using System;

namespace NORDEVEX.UI
{
    public interface ILevelUpProvider
    {
        event Action OnBeginLevelUp;
        event Action OnFinishLevelUp;
        void        Hide();
        void        BeginLevelUp(int points, InventoryGrid targetInventoryGrid);
        bool        CanBeginLevelUp(InventoryGrid inventoryGrid);
    }
}
