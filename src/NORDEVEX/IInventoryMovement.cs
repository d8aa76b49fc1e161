/*
 * Cursor movement contract for the inventory. It tracks the current Region, shop item, drag and
 * mouse flags, a row index and the highlight cell position. It raises four events, for mouse
 * highlight, setup, drag start and combine checks.
 */
using System;
using NORDEVEX.UI;
using UnityEngine;

namespace NORDEVEX
{
    public interface IInventoryMovement
    {
        public Region CurrentRegion   { get; set; }
        UIShopItem3D  CurrentUIShopItem3D { get;  set; }
        bool          IsHaveHighlightCellObject { get;  set; }
        SwitchDirection Direction       { get; }
        Vector2Int                 GridSize         { get; }
        bool                       IsMouseStartDrag { get; set; }
        public bool                IsDragging       { get; set; }
        public int                 PositionYCurrent { get; set; }
        public float               TimeDelayMovement { get; }
        public bool                UsingKey { get; set; }
        bool IsMouse { get; }

        void                       SetCurrentRegionInventory(Vector2Int position);
        Vector2Int                 CurrentHighlightCellPosition { get; }
        /// <summary>
        /// Both bool events carry one flag, while eventStartDrag and eventCheckEventCombine carry
        /// none.
        /// </summary>
        event Action<bool>         eventShopHighlightWithMouse;
        event Action<bool>         eventSetupHighlight;
        event Action               eventStartDrag;
        event Action               eventCheckEventCombine;
    }
}
