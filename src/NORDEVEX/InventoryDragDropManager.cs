/*
 * Tracks one item at a time as it is dragged between the managed inventory grids. StartedDragging
 * records the grid, the item, its rotation, and the offsets between the mouse and the item. While
 * dragging, Update eases the item toward the mouse each frame, cycles its rotation on right-click
 * and reverts on Back. StoppedDragging takes the item out of its source grid. It places the item
 * on the first managed grid under the mouse if it fits and the drop is not a revert. Otherwise it
 * puts the item back at its original origin and direction. The virtual members let derived classes
 * extend this flow.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using NORDEVEX.UI;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using VContainer;

namespace NORDEVEX {
    public class InventoryDragDropManager : MonoBehaviour, IInventoryDragDropHandler {
        /// <summary>
        /// Rotation chosen during the drag. It can differ from the item's own Direction until the
        /// drop.
        /// </summary>
        protected Dir _direction;
        /// <summary>
        /// Set in Awake, so the last manager to wake becomes Instance. Update calls through it to
        /// end a drag.
        /// </summary>
        public static InventoryDragDropManager Instance { get; private set; }

        protected virtual void Awake() {
            Instance = this;
            _soundPlayer = CoreLifetimeScope.SharedContainer.Resolve<ISoundPlayer>();
        }

        #region API

        /// <summary>
        /// Becomes false only when StoppedDragging clears _draggingItem.
        /// </summary>
        public bool IsDragging => _draggingItem != null;

        public GridPlacedItem CurrentDragItem => _draggingItem;

        public Vector2Int ControllerCurrentGridOrigin => _controllerCurrentGridOrigin;

        public event Action<Vector3> OnDragStart;
        public event Action OnDragEnd;

        protected void EmitOnDragStart(Vector3 pos) {
            OnDragStart?.Invoke(pos);
        }

        protected void EmitOnDragEnd() {
            OnDragEnd?.Invoke();
            // Every drag end also plays the pick sound.
            _soundPlayer.PlayUISound(GameSoundID.Inventory_Pick);
        }

        public Dir Direction => _direction;

        public virtual void StartedDragging(InventoryGrid inventoryGrid, GridPlacedItem placedItem,
            UIItemToolTip3D itemToolTip3D = null) {
            // The cursor stays hidden for the whole drag; StoppedDragging shows it again.
            Cursor.visible = false;
            _draggingGrid = inventoryGrid;
            _draggingItem = placedItem;
            _direction = placedItem.Direction;
            Vector2 localPoint;
            Vector3 worldPoint;

            RectTransformUtility.ScreenPointToLocalPointInRectangle(inventoryGrid.ItemContainer,
                Input.mousePosition, inventoryGrid.CanvasCamera, out localPoint);

            RectTransformUtility.ScreenPointToWorldPointInRectangle(inventoryGrid.ItemContainer,
                Input.mousePosition, null, out worldPoint);

            Vector2Int mouseGridPosition = inventoryGrid.ConvertLocalPosition(localPoint);
            // This is the grabbed cell relative to the item's origin. For example, an origin of
            // (2,3) with the mouse on (3,4) gives (1,1). A later drop with the mouse on (6,2) then
            // targets origin (5,1).
            Vector2Int mouseGridPositionOffset = mouseGridPosition - placedItem.GridOrigin;

            // The mouse's offset from the item's anchored position, plus the rotation offset of
            // the starting direction in cells times CellSize. Update subtracts this so the grab
            // point stays under the cursor.
            Vector2 anchoredOffset = localPoint - placedItem.GetComponent<RectTransform>().anchoredPosition;
            Vector2 anchoredRotationOffset = (Vector2)placedItem.ItemData.GetRotationOffset(_direction) * _draggingGrid.CellSize;
            anchoredOffset += anchoredRotationOffset;

            Debug.Log($"LocalPoint = {localPoint} worldPoint = {worldPoint} mouseGridPosition = {mouseGridPosition} " +
                      $"mouseGridPositionOffset = {mouseGridPositionOffset} anchoredOffset = {anchoredOffset}");

            _mouseGridPositionOffset = mouseGridPositionOffset;
            _mouseDragAnchoredOffset = anchoredOffset;
        }

        public virtual void StopDrag(bool revert = false) {
        }

        public virtual void StoppedDragging(InventoryGrid sourceInventoryGrid, GridPlacedItem placedItem, bool revert,
            out bool purchased, out bool destroyTemp, bool isInsideGrid = true, bool isTempItem = false) {
            // The base class always reports false for both out flags.
            purchased = false;
            destroyTemp = false;
            Cursor.visible = true;
            _draggingGrid = null;
            _draggingItem = null;

            InventoryGrid targetGrid = null;
            // The first grid in list order whose converted mouse cell is valid wins, so order
            // matters when grids overlap on screen.
            foreach (InventoryGrid aGrid in managedInventoryGrids) {
                Vector3 pos = Input.mousePosition;
                Vector2 localPoint;
                RectTransformUtility.ScreenPointToLocalPointInRectangle(aGrid.ItemContainer,
                    pos, aGrid.CanvasCamera, out localPoint);

                Vector2Int testGridPos = aGrid.ConvertLocalPosition(localPoint);
                if (aGrid.IsValidGridPosition(testGridPos)) {
                    Debug.Log($"test aGrid {aGrid.name} == TARGET ");
                    targetGrid = aGrid;
                    break;
                }
            }


            // The item leaves the source first, so its own cells don't block a drop that overlaps
            // its old position in the same grid.
            sourceInventoryGrid.RemoveItem(placedItem);
            var instancedItem = placedItem.InstancedItem;
            bool placed = false;
            if (targetGrid != null) {
                Vector3 pos = Input.mousePosition;
                Vector2 localPoint;
                RectTransformUtility.ScreenPointToLocalPointInRectangle(targetGrid.ItemContainer,
                    pos, targetGrid.CanvasCamera, out localPoint);
                Vector2Int testGridPos = targetGrid.ConvertLocalPosition(localPoint);
                testGridPos -= _mouseGridPositionOffset;
                if (targetGrid.IsValidGridPosition(testGridPos)) {
                    // A revert refuses placement even when the item would fit.
                    if (targetGrid.IsItemPlaceable(placedItem.ItemData, testGridPos, _direction) && !revert) {
                        Debug.Log($"Will Drop Object at {testGridPos}");
                        targetGrid.PlaceItem(instancedItem, testGridPos, _direction, false);
                        placed = true;
                    } else {
                        Debug.Log($"[Cannot Drop!] Drop Object at {testGridPos}");
                    }
                }
            }

            if (!placed || revert) {
                // The fallback uses placedItem's stored origin and direction, so any rotation
                // chosen during the drag is discarded.
                sourceInventoryGrid.PlaceItem(instancedItem, placedItem.GridOrigin, placedItem.Direction, false);
            } else {
                if (targetGrid != null) {
                    targetGrid.EmitGridUpdated();
                }
            }

            // The source grid is updated on every drop. The target grid is updated only when the
            // item landed there.
            sourceInventoryGrid.EmitGridUpdated();
        }

        public virtual bool CheckTargetInventoryGrid(InventoryGrid targetInventoryGrid, GridPlacedItem placedItem,
            bool revert, out Vector2Int placedObjectOrigin, bool isInsideGrid = true) {
            // The base overloads accept any target and report a zero origin.
            placedObjectOrigin = new Vector2Int();
            return true;
        }

        public virtual bool CheckTargetInventoryGrid(InventoryGrid targetInventoryGrid, GridPlacedItem placedItem,
            Vector2Int placedObjectOrigin, bool revert) {
            return true;
        }

        #endregion

        #region Internal Methods

        protected virtual void Update() {
            if (_draggingItem == null) {
                return;
            }

            // Each right-click advances one step through InventoryItemData.GetNextDir.
            if (Input.GetMouseButtonDown(1)) {
                _direction = InventoryItemData.GetNextDir(_direction);
            }

            Vector2 localPoint;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(_draggingGrid.ItemContainer,
                Input.mousePosition, _draggingGrid.CanvasCamera, out localPoint);
            // Taken together with the rotation offset below, the target is the start position plus
            // the mouse movement, minus the starting rotation offset, plus the current one. With
            // an unchanged direction, the item follows the mouse exactly.
            localPoint += new Vector2(-_mouseDragAnchoredOffset.x, -_mouseDragAnchoredOffset.y);

            var direction = _draggingItem.ItemData.GetRotationOffset(_direction);
            localPoint += new Vector2(direction.x, direction.y) * _draggingGrid.CellSize;

            float rotationAngle = _draggingItem.ItemData.GetRotationAngle(_direction);

            // Unscaled time keeps the easing working while the game is paused. At 60 fps the
            // factor is about 0.33 per frame.
            _draggingItem.GetComponent<RectTransform>().anchoredPosition =
                Vector2.Lerp(_draggingItem.GetComponent<RectTransform>().anchoredPosition,
                    localPoint, Time.unscaledDeltaTime * 20f);
            // The angle is negated so a positive rotation angle turns the item clockwise on
            // screen.
            _draggingItem.transform.localRotation = Quaternion.Lerp(
                _draggingItem.transform.localRotation, Quaternion.Euler(0, 0, -rotationAngle),
                Time.unscaledDeltaTime * 30f);

            if (UIGetInputRewired.Instance.GetButtonDown("Back")) {
                // Back ends the drag as a revert, so the item returns to its source grid and
                // origin.
                Instance.StoppedDragging(_draggingItem.InventoryGrid, _draggingItem, true, out _, out _);
            }
        }

        #endregion

        #region PROTECTED_FIELDS

        [SerializeField] protected List<InventoryGrid> managedInventoryGrids;

        #endregion

        #region PRIVATE_FIELDS

        protected InventoryGrid _draggingGrid;
        protected GridPlacedItem _draggingItem;
        protected Vector2Int _mouseGridPositionOffset;
        private Vector2 _mouseDragAnchoredOffset;
        protected Vector2Int _controllerCurrentGridOrigin;
        protected ISoundPlayer _soundPlayer;

        #endregion
    }
}
