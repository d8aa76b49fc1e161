/*
 * View contract for one grid slot. It is set up from a GridSlot and a cell size, switches
 * SlotState and reports its world corners. It also links adjacent positions, recolors by tier or
 * through a custom tween, and is disposed with Dispose.
 */
using System.Collections.Generic;
using NORDEVEX.UI;
using DG.Tweening;
using UnityEngine;

namespace NORDEVEX
{
    public interface IGridSlotView
    {
        void Setup(GridSlot gridSlot, float cellSize);
        void SetState(SlotState state);
        Vector3[] WorldCorners { get; }
        void OnClearPlacedItem();
        void RefreshTransform();
        void ConnectGrid(List<Vector2Int> gridPositionList);
        void CountAdjacentGrid(List<Vector2Int> gridPositionList);
        InventoryHighlight GetHighlightFrame();
        void            SetTierColor(TierScheme.TierColor tierColor);
        void            Dispose();
        /// <summary>
        /// Returns the DOTween Tween, so callers can chain it or kill it.
        /// </summary>
        Tween           SetCustomColorColor(Color _color, Color _colorInner, float duration, Ease ease);
    }
}
