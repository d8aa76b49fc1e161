/*
 * Runs the bag's level-up. BeginLevelUp stores the target grid and the points, shows the panel,
 * raises OnBeginLevelUp and builds one button per expandable cell. If no cell is expandable, the
 * grid grows first. A click removes every button and asks the grid to unlock that cell. The grid's
 * callback spends a point and then rebuilds the buttons or calls Finish. Finish hides the panel
 * and raises OnFinishLevelUp. _unlocking keeps a second click out while an unlock is pending.
 */
using System;
using System.Collections.Generic;
using NORDEVEX.UI;
using TMPro;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// The bag's level-up: for each inventory point the player picks one locked cell next to the
    /// unlocked ones, shown as an expansion button on that cell. When no locked cell is left the
    /// grid first grows by a row or column. Finishes when the points are spent.
    /// </summary>
    public class InventoryLevelUpController : MonoBehaviour, ILevelUpProvider
    {
        [SerializeField] private GameObject panel;
        [SerializeField] private TextMeshProUGUI txtPoints;
        [SerializeField] private UIInventoryExpansionButton expansionButtonPrefab;
        [SerializeField] private Transform buttonContainer;
        [SerializeField] private CustomHighlight rerollButtonHighlight;

        private readonly List<UIInventoryExpansionButton> _buttons = new List<UIInventoryExpansionButton>();
        private InventoryGrid _targetGrid;
        private int _points;
        /// <summary>
        /// Makes the first Hide run only once, however often Initialization is called.
        /// </summary>
        private bool _initialized;
        /// <summary>
        /// True from a click until the grid's unlock callback returns; clicks in between are
        /// ignored.
        /// </summary>
        private bool _unlocking;

        public event Action OnBeginLevelUp;
        public event Action OnFinishLevelUp;

        public void Initialization()
        {
            if (_initialized) return;
            _initialized = true;
            Hide();
        }

        public void Hide()
        {
            ClearButtons();
            if (panel != null) panel.SetActive(false);
        }

        public bool CanBeginLevelUp(InventoryGrid inventoryGrid)
        {
            return inventoryGrid != null &&
                   (inventoryGrid.AllExpandablesCells().Count > 0 || inventoryGrid.DetermineGrowVector() != Vector2Int.zero);
        }

        public void BeginLevelUp(int points, InventoryGrid targetInventoryGrid)
        {
            // Zero or negative points, or a grid with no room, leaves everything untouched and
            // raises no event.
            if (points <= 0 || !CanBeginLevelUp(targetInventoryGrid)) return;

            _targetGrid = targetInventoryGrid;
            _points = points;
            if (panel != null) panel.SetActive(true);
            OnBeginLevelUp?.Invoke();
            ShowExpansionButtons();
        }

        public void HighlightButtonRerollStateTransition(bool isHighlight)
        {
            if (rerollButtonHighlight != null) rerollButtonHighlight.UpdateHighlight(isHighlight);
        }

        private void ShowExpansionButtons()
        {
            ClearButtons();
            // The counter shows the points still to spend, refreshed on every rebuild.
            if (txtPoints != null) txtPoints.text = _points.ToString();

            var cells = _targetGrid.AllExpandablesCells();
            if (cells.Count == 0)
            {
                var growVector = _targetGrid.DetermineGrowVector();
                if (growVector == Vector2Int.zero)
                {
                    Finish();
                    return;
                }

                _targetGrid.Grow(growVector);
                cells = _targetGrid.AllExpandablesCells();
            }

            var parent = buttonContainer != null ? buttonContainer : _targetGrid.UIContainerTransform;
            // Button positions are offset by half a cell so each button sits at its cell's centre
            // rather than its corner.
            var halfCell = new Vector3(0.5f, 0.5f) * _targetGrid.CellSize;
            foreach (var cell in cells)
            {
                var button = Instantiate(expansionButtonPrefab, parent);
                button.transform.localPosition = _targetGrid.GetRelativePosition(cell.position.x, cell.position.y) + halfCell;
                button.ExpansionPosition = cell.position;
                button.OnClick = HandleExpansionClick;
                _buttons.Add(button);
            }
        }

        private void HandleExpansionClick(Vector2Int position)
        {
            if (_unlocking || _points <= 0) return;
            _unlocking = true;
            // The buttons go before the unlock starts, so no other cell can be chosen during it.
            ClearButtons();
            _targetGrid.UnlockCell(position, () =>
            {
                _unlocking = false;
                // The point is spent only when the unlock has finished.
                _points--;
                if (_points > 0)
                {
                    ShowExpansionButtons();
                }
                else
                {
                    Finish();
                }
            });
        }

        private void Finish()
        {
            // Zeroing the points makes any late click return at once.
            _points = 0;
            Hide();
            OnFinishLevelUp?.Invoke();
        }

        private void ClearButtons()
        {
            foreach (var button in _buttons)
            {
                if (button != null) Destroy(button.gameObject);
            }

            _buttons.Clear();
        }
    }
}
