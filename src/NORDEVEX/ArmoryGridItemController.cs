using System.Collections;
using NORDEVEX.UI;
using UnityEngine;
using VContainer;

namespace NORDEVEX
{
    /// <summary>
    /// The mouse on an item of the armory table: hovering highlights it and, after the tooltip
    /// delay, shows its tooltip; a click selects it (pins the highlight and locks the tooltip, so
    /// it can be unlocked or its tiers browsed). Items on the table are not dragged.
    /// </summary>
    public class ArmoryGridItemController : GridItemController
    {
        private IArmoryRoomManagementScreen _screen;
        private IArmoryRoomTooltipManager _tooltipManager;

        private ArmoryPlaceItem Item => PlacedItem as ArmoryPlaceItem;

        protected override void Awake()
        {
            _screen = CoreLifetimeScope.SharedContainer.Resolve<IArmoryRoomManagementScreen>();
            _tooltipManager = CoreLifetimeScope.SharedContainer.Resolve<IArmoryRoomTooltipManager>();
        }

        /// <summary>
        /// Takes the place of the inventory controller on an item's model: same origin, same item.
        /// </summary>
        public void TakeOver(GridItemController source)
        {
            originTransform = source.OriginTransform;
            PlacedItem = source.PlacedItem;
        }

        protected override void OnMouseEnter()
        {
            if (Item == null || !_screen.CanMove) return;
            _tooltipManager.MouseEnter = true;
            if (_tooltipManager.LockTooltip) return;
            _screen.Highlighter.UpdateHighlight(PlacedItem);
            StopAllCoroutines();
            StartCoroutine(ShowAfterDelay());
        }

        protected override void OnMouseExit()
        {
            if (Item == null) return;
            _tooltipManager.MouseEnter = false;
            StopAllCoroutines();
            if (_tooltipManager.LockTooltip) return;
            HideTooltip();
            _screen.Highlighter.Unhighlight();
        }

        protected override void OnMouseOver()
        {
        }

        protected override void OnMouseDrag()
        {
        }

        protected override void OnMouseUp()
        {
        }

        protected override void OnMouseDown()
        {
            if (Item == null || !_screen.CanMove || !PlacedItem.HitTestScreenPoint(Input.mousePosition)) return;
            StopAllCoroutines();
            _screen.Highlighter.UnPin();
            ShowTooltip();
            _screen.Highlighter.Pin(PlacedItem);
            _tooltipManager.LockTooltip = true;
        }

        IEnumerator ShowAfterDelay()
        {
            yield return new WaitForSecondsRealtime(_tooltipManager.DelayShow);
            if (_tooltipManager.MouseEnter && !_tooltipManager.LockTooltip) ShowTooltip();
        }

        private void ShowTooltip()
        {
            _tooltipManager.CurrentItemData = Item;
            Item.ShowArmoryTooltip();
            _tooltipManager.IsShowingTooltip = true;
        }

        private void HideTooltip()
        {
            if (!_tooltipManager.IsShowingTooltip) return;
            _tooltipManager.GetTooltip().Hide();
            _tooltipManager.IsShowingTooltip = false;
        }
    }
}
