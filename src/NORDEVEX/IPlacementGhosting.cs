/*
 * Ghost preview during a drag: SetupDrag at a mouse position, UpdateGhosting per Dir, and
 * FinishDrag to end it.
 */
using NORDEVEX.UI;
using UnityEngine;

namespace NORDEVEX
{
    public interface IPlacementGhosting
    {
        void SetupDrag(Vector3 mousePos);
        void FinishDrag();      
        void UpdateGhosting(Dir dir);
        GridPlacedItem CurrentGhostingItem { get; }
        bool IsItemOutsideGrid {get; set;}
    }
}
