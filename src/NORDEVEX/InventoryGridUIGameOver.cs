/*
 * Builds a grid for the game-over screen in which every slot starts locked and is moved to its own
 * render layer, with a typed array of the slot views kept beside the grid. CreateGrid must run
 * before any unlock, because OnCellUnlocked looks slots up in that array. It then plays their
 * reveal with the duration and setup given through the two write-only properties. Placed items are
 * hidden at zero scale with their shadows off.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering;
using NORDEVEX.UI;
using VContainer;

namespace NORDEVEX
{
    public class InventoryGridUIGameOver : SuperInventoryGrid
    {
        private float _durationShowCell;
        private SetupCellShow _setupCellShow;
        private GridSlotView3DGameEnd[,] _gridSlot;
        /// <summary>
        /// Both values are read on each unlock, so set them before cells are unlocked; the duration
        /// is 0 until it is set.
        /// </summary>
        public float DurationShowCellTween { set => _durationShowCell = value; }
        public SetupCellShow SetupCellShow { set => _setupCellShow = value; }

        public override void Initialization()
        {
            // Repeated calls return here, so the provider is resolved only once.
            if (_initialized)
            {
                return;
            }

            _initialized = true;
            _gameStateProvider = CoreLifetimeScope.SharedContainer.Resolve<IGameStateProvider>();
        }

        public void CreateGrid(int width, int height)
        {
            gridWidth = width;
            gridHeight = height;
            _gridSlot = new GridSlotView3DGameEnd[width, height];
            _grid = new Grid<GridSlot>(gridWidth, gridHeight, (grid, x, y) =>
            {
                var gameObject = InstantiateSlotUI();
                // GetComponentsInChildren includes the root transform, so the slot object itself
                // also moves to the layer.
                foreach (Transform child in gameObject.GetComponentsInChildren<Transform>())
                {
                    child.gameObject.layer = LayerMask.NameToLayer("InventoryEndGameUI");
                }

                var gridSlotView3D = gameObject.GetComponent<GridSlotView3D>();
                gameObject.gameObject.name = string.Format("Slot_{0}_{1}", x, y);
                
                bool locked = true;

                // The as cast leaves the entry null when the view is not the game-end type, and
                // OnCellUnlocked then skips that cell.
                _gridSlot[x, y] = gridSlotView3D as GridSlotView3DGameEnd;
                return new GridSlot(grid, x, y, gridSlotView3D, locked, cellSize);
            });
        }

        /// <summary>
        /// Empty override, so the base class's per-frame logic does not run for this grid.
        /// </summary>
        protected override void Update()
        {
        }

        protected override void OnCellUnlocked(Vector2Int gridPosition)
        {
            if (_gridSlot[gridPosition.x, gridPosition.y] != null)
            {
                _gridSlot[gridPosition.x, gridPosition.y].SetAnimShow(_durationShowCell, _setupCellShow);
            }
        }

        public override void SetUpPlacedItem(GridPlacedItem placedItem)
        {
            var itemController = placedItem.GetComponentInChildren<GridItemController>();

            if (itemController)
            {
                var itemTransform = itemController.OriginTransform;
                // Zero scale hides the item's visuals while the item stays placed.
                itemTransform.localScale = Vector3.zero;
                var childs = itemTransform.GetComponentsInChildren<MeshRenderer>();
                if (childs.Length != 0)
                {
                    foreach (var child in childs)
                    {
                        child.shadowCastingMode = ShadowCastingMode.Off;
                    }
                }
            }
        }
    }
}
