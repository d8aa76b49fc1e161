/*
 * Lets a 3D shop or temporary item be hovered, right-clicked and dragged into the character
 * inventory grid, and shows its tooltip after a delay. Start resolves the shared services and
 * subscribes to the parent UIShopItem3D's show/hide events, and Setup must supply the item before
 * any mouse handler runs. OnMouseDown only arms a drag after the purchase and fit checks pass. The
 * first OnMouseDrag frame then builds a GridPlacedItem in SetUpDrag, hands it to the drag-drop
 * handler and hides this object's meshes and colliders. When a drag is running, OnMouseUp calls
 * StopDrag, which either removes the shop object after a drop or restores its visuals.
 */
using NORDEVEX;
using System;
using System.Collections;
using Sirenix.Utilities;
using UnityEngine;
using VContainer;

namespace NORDEVEX.UI
{
    public class UIItemToolTip3D : MonoBehaviour
    {
        /// <summary>
        /// Seconds DelayedShow waits before showing the tooltip; at 0, EventInternalShowTooltip
        /// shows it at once without starting a coroutine.
        /// </summary>
        [SerializeField, Range(0f, 10f), Tooltip("How long of a delay to expect before showing the tooltip.")]
        float m_Delay = 0.5f;

        /// <summary>
        /// Only ever raised with 1, on a right mouse press while the pointer is over this item.
        /// </summary>
        public event Action<int> eventOnMouseClick;
        /// <summary>
        /// Hover and exit are raised in pairs, guarded by _emission, so repeated enters without an
        /// exit raise hover once.
        /// </summary>
        public event Action eventOnMouseHover;
        public event Action eventOnMouseExit;

        /// <summary>
        /// Keeps OnTooltip from being called twice in a row with the same value.
        /// </summary>
        bool _isTooltipShown;
        /// <summary>
        /// True from the hover event until the matching exit event.
        /// </summary>
        bool _emission;
        IInventoryManager _inventoryManager;
        IShopItem3DProvider _shopItem3DProvider;
        UIShopItem3D _item3D;
        IInventoryMovement _inventoryMovement;
        ICursorManager _cursorManager;
        IInventoryDragDropHandler _inventoryDragDropHandler;
        IPlacementGhosting _placementGhosting;
        ICursorSetterManager _cursorSetterManager;
        ISoundPlayer _soundPlayer;
        IInventoryTemporary _inventoryTemporary;
        private Camera ViewCamera { get { return Camera.main; } }
        /// <summary>
        /// Null until the first SetUpDrag; while it is null, EnableHighlightCell first builds a
        /// highlight shape from the item data.
        /// </summary>
        GridPlacedItem _gridPlacedItem;
        public bool IsTempItem => _isTempItem;
        public GridPlacedItem GridPlacedItem => _gridPlacedItem;

        /// <summary>
        /// Horizontal plane through the world origin, used only by the local
        /// RaycastScreenPointToWorldPoint; SetUpDrag uses the grid's own raycast instead.
        /// </summary>
        Plane _raycastPlane = new Plane(Vector3.up, Vector3.zero);
        NORDEVEX.InstancedItem _instancedItem;
        public NORDEVEX.InstancedItem InstancedItem => _instancedItem;
        public float TooltipDelay { get => m_Delay; set => m_Delay = value; }
        InventoryGrid _inventoryGrid;
        IInventoryHighlighter _inventoryHighlighter;
        /// <summary>
        /// Armed by OnMouseDown once its checks pass and cleared by StopDrag; OnMouseDrag ignores
        /// drags while it is false.
        /// </summary>
        bool _isCanDrag = false;
        /// <summary>
        /// True from SetUpDrag until StopDrag; OnMouseUp ends a drag only when it is set.
        /// </summary>
        bool _isDragging;
        float CellSize => _inventoryGrid.CellSize;
        UIShopItem3D _uiShopItem3D;
        /// <summary>
        /// Set by Setup; temporary items skip the purchase check and take their start cell from the
        /// temporary position.
        /// </summary>
        bool _isTempItem;

        /// <summary>
        /// Needs a UIShopItem3D on this object or a parent; if there is none, the event
        /// subscriptions throw a NullReferenceException.
        /// </summary>
        private void Start()
        {
            _item3D = GetComponentInParent<UIShopItem3D>();
            _item3D.OnInternalHideTooltip += InternalHideTooltip;
            _item3D.OnInternalShowTooltip += EventInternalShowTooltip;
            _inventoryManager = CoreLifetimeScope.SharedContainer.Resolve<IInventoryManager>();
            _shopItem3DProvider = CoreLifetimeScope.SharedContainer.Resolve<IShopItem3DProvider>();
            _inventoryMovement = CoreLifetimeScope.SharedContainer.Resolve<IInventoryMovement>();
            _cursorManager = CoreLifetimeScope.SharedContainer.Resolve<ICursorManager>();
            _inventoryDragDropHandler = CoreLifetimeScope.SharedContainer.Resolve<IInventoryDragDropHandler>();
            _placementGhosting = CoreLifetimeScope.SharedContainer.Resolve<IPlacementGhosting>();
            _cursorSetterManager = CoreLifetimeScope.SharedContainer.Resolve<ICursorSetterManager>();
            _soundPlayer = CoreLifetimeScope.SharedContainer.Resolve<ISoundPlayer>();
            _inventoryTemporary = CoreLifetimeScope.SharedContainer.Resolve<IInventoryTemporary>();
            _inventoryHighlighter = CoreLifetimeScope.SharedContainer.Resolve<IInventoryHighlighter>();

            // Cached here; SetUpDrag fetches it again if it is still null.
            _inventoryGrid = _inventoryManager.CharacterInventoryGrid.GetComponent<InventoryGrid>();
        }

        private void OnDestroy()
        {
            // Unity's bool check is false for a destroyed parent, so no unsubscribing is tried on
            // it.
            if (_item3D)
            {
                _item3D.OnInternalHideTooltip -= InternalHideTooltip;
                _item3D.OnInternalShowTooltip -= EventInternalShowTooltip;
            }
        }
        /// <summary>
        /// Must be called before any mouse handler runs, because those handlers read _instancedItem
        /// and _uiShopItem3D without null checks.
        /// </summary>
        public void Setup(InstancedItem instancedItem, UIShopItem3D uiShopItem3D, bool isTempItem)
        {
            _instancedItem = instancedItem;
            _uiShopItem3D = uiShopItem3D;
            _isTempItem = isTempItem;
        }

        public virtual void OnTooltip(bool show)
        {
            if (_item3D)
            {
                _item3D.ShowTooltip(show);
            }
        }

        /// <summary>
        /// Only arms the drag; the dragged copy is built later on the first OnMouseDrag. It bails
        /// out unless the shop inventory is open, the pointer is outside the temporary position
        /// region and control is in gameplay.
        /// </summary>
        private void OnMouseDown()
        {
            if (_inventoryManager.InventoryState != InventoryState.InventoryShop ||
                _inventoryMovement.CurrentRegion == Region.TemporaryPosition ||
                _cursorManager.GameControlState != ControlState.Gameplay)
            {
                return;
            }
            
            // A shop item must be affordable and have a free spot in the inventory. If either
            // check fails, it plays error feedback and a sound and leaves _isCanDrag false.
            if(!_isTempItem)
            {
                if (!_inventoryManager.CheckCanPurchaseItem(_instancedItem, false) || _inventoryManager.FindInsertPosition(_instancedItem.ItemData) == null)
                {
                    _uiShopItem3D.PlayErrorFeedback();
                    _soundPlayer.PlayUISound(GameSoundID.UI_Error_Small_1);
                    return;
                }
            }

            // For temporary items the grid cell is created and enabled before the fit check; a
            // failed fit gives visual feedback only, with no sound.
            if (_isTempItem)
            {
                if (_inventoryTemporary.UseInventoryTemporaryPosition)
                {
                    _inventoryTemporary.CreateGridCell(_instancedItem);
                    _inventoryTemporary.EnableGridCell();
                }
                if (_inventoryManager.FindInsertPosition(_instancedItem.ItemData) == null)
                {
                    _uiShopItem3D.PlayErrorFeedback();
                    return;
                }
            }

            // Not armed while another drag is in progress.
            if (!_inventoryDragDropHandler.IsDragging)
            {
                _isCanDrag = true;
            }
        }

        /// <summary>
        /// Unity calls this every frame while the pointer stays over the collider.
        /// </summary>
        private void OnMouseOver()
        {
            if (_inventoryMovement.CurrentRegion == Region.TemporaryPosition ||
                _cursorManager.GameControlState != ControlState.Gameplay)
            {
                return;
            }

            // A shop item with nothing being dragged raises right-clicks and registers itself as
            // the current shop item in the movement service.
            if (!_isTempItem && !_inventoryDragDropHandler.IsDragging)
            {
                if (Input.GetMouseButtonDown(1))
                {
                    eventOnMouseClick?.Invoke(1);
                }

                if (_inventoryMovement.CurrentUIShopItem3D == null || _inventoryMovement.CurrentUIShopItem3D != _item3D)
                {
                    if (!_isTempItem)
                    {
                        _inventoryMovement.CurrentUIShopItem3D = _item3D;
                    }
                }
            }
            else
            {
                // Reached by temporary items, and by any item while a drag runs. Temporary items
                // re-enable highlighting and redraw the highlight cell each frame.
                if (_isTempItem)
                {
                    if (!_inventoryTemporary.CanHighlightTemporaryPosition)
                    {
                        _inventoryTemporary.CanHighlightTemporaryPosition = true;
                    }
                }

                if (_isTempItem)
                {
                    EnableHighlightCell();
                }

                if (Input.GetMouseButtonDown(1) && !_inventoryDragDropHandler.IsDragging)
                {
                    eventOnMouseClick?.Invoke(1);
                }
            }
        }

        /// <summary>
        /// Draws the highlight at the current temporary position. Tall or square items face Right
        /// and wider ones face Up, so 1x3 gives Right and 3x1 gives Up. That direction is used only
        /// when the temporary inventory holds a weapon; otherwise the temporary's own Dir applies.
        /// </summary>
        public void EnableHighlightCell()
        {
            InventoryItemData data = _instancedItem.ItemData;
            int width = data.width, height = data.height;
            Dir dir = height >= width ? Dir.Right : Dir.Up;
            // CurrentTemporaryPosition must be a valid index into TemporaryPositionData.
            Transform temporaryPositon = _inventoryTemporary.TemporaryPositionData[_inventoryTemporary.CurrentTemporaryPosition].transform;
            float cellSize = _inventoryTemporary.GridCellSize.x;
            Vector3 anchor = Vector3.zero;
            // A zero anchor makes this the world position of the temporary position's own origin.
            Vector3 position = temporaryPositon.TransformPoint(anchor);
            Vector3 scale = temporaryPositon.transform.localScale;
            if (_gridPlacedItem == null)
            {
                Dir temporaryDir = _inventoryTemporary.HaveTemporaryWeapon ? dir : _inventoryTemporary.Dir;
                Vector2Int origin = _inventoryTemporary.GridOrigin;
                _inventoryHighlighter.CreateHighlight(temporaryDir, origin, data, position, scale, true);
            }
            _inventoryHighlighter.Highlight(_gridPlacedItem, position, scale, true);
            // The highlighter's lock follows the temporary inventory's lock state.
            _inventoryHighlighter.LockHighlight(_inventoryTemporary.LockHighlight);
        }

        /// <summary>
        /// Uses the same region and control guard as OnMouseOver, then sets the grab cursor, starts
        /// the tooltip and raises hover once.
        /// </summary>
        private void OnMouseEnter()
        {
            if (_inventoryMovement.CurrentRegion == Region.TemporaryPosition ||
                _cursorManager.GameControlState != ControlState.Gameplay)
            {
                return;
            }

            // Temporary items never become the current shop item.
            if (_inventoryMovement.CurrentUIShopItem3D == null || _inventoryMovement.CurrentUIShopItem3D != _item3D)
            {
                if (!_isTempItem)
                {
                    _inventoryMovement.CurrentUIShopItem3D = _item3D;
                }
            }

            _cursorSetterManager.SetCursor(CursorState.GRAB);
            // isActiveAndEnabled also requires the GameObject to be active, and coroutines cannot
            // start on an inactive object.
            if (enabled && isActiveAndEnabled)
            {
                EventInternalShowTooltip();
            }

            if (_emission) return;
            _emission = true;
            eventOnMouseHover?.Invoke();
        }

        /// <summary>
        /// Unity calls this every frame while the button is held after a press on the collider. The
        /// first frame with no drag running builds the drag; later frames only keep the grab
        /// cursor.
        /// </summary>
        private void OnMouseDrag()
        {
            if (_inventoryManager.InventoryState == InventoryState.Loot ||
                _inventoryManager.InventoryState == InventoryState.LootGrid) return;
            if (_cursorManager.GameControlState != ControlState.Gameplay || _isCanDrag == false) return;
            
            if (_isTempItem)
            {
                if (!_inventoryTemporary.CanHighlightTemporaryPosition)
                {
                    _inventoryTemporary.CanHighlightTemporaryPosition = true;
                }
            }

            if (_inventoryDragDropHandler.IsDragging)
            {
                _cursorSetterManager.SetCursorHandGrab();
            }
            else
            {
                SetUpDrag();
            }
        }

        /// <summary>
        /// Creates the placed copy at the pointer's cell, registers it with the drag-drop handler,
        /// and hides the 3D shop visuals and colliders under the parent. StopDrag turns them back
        /// on when the item is not dropped.
        /// </summary>
        public void SetUpDrag()
        {
            if (_inventoryGrid is null)
            {
                _inventoryGrid = _inventoryManager.CharacterInventoryGrid.GetComponent<InventoryGrid>();
            }

            _gridPlacedItem = _inventoryGrid.InstantiateGridPlacedItem();
            Vector3 worldPoint;
            // The hit flag is ignored, so worldPoint is used whatever the raycast returns.
            _inventoryGrid.RaycastScreenPointToWorldPoint(Input.mousePosition, out worldPoint);
            SetData(out Vector2Int gridPosition, out Vector3 posOffset, out Dir dir, worldPoint);

            _gridPlacedItem.Setup(_instancedItem.ItemData, _instancedItem, _inventoryGrid, gridPosition, posOffset, dir);
            _gridPlacedItem.gameObject.name = "Item_" + _instancedItem.ItemData.name;

            if (_isTempItem)
            {
                // Builds the temporary grid cell for the dragged temporary item.
                _inventoryTemporary.CreateGridCell(_instancedItem);
            }

            RGUtility.SetLayerRecursively(_gridPlacedItem.gameObject, LayerMask.NameToLayer("Inventory"));

            _isDragging = true;
            _inventoryDragDropHandler.StartedDragging(_inventoryGrid, _gridPlacedItem, this);
            _placementGhosting.IsItemOutsideGrid = true;

            // Affects every renderer under the parent, siblings included; ForEach is the Sirenix
            // enumerable extension.
            transform.parent.GetComponentsInChildren<MeshRenderer>().ForEach(mesh => mesh.enabled = false);

            if (_item3D)
            {
                _item3D.OnShowVfxSmoke(false);
            }

            if (transform.childCount>0)
            {
                transform.GetChild(0).gameObject.SetActive(false);
            }

            transform.parent.GetComponentsInChildren<MeshCollider>().ForEach(mesh => mesh.enabled = false);
            transform.parent.GetComponentsInChildren<BoxCollider>().ForEach(mesh => mesh.enabled = false);
        }

        /// <summary>
        /// A shop item starts at the cell under the pointer, facing Up. The container-local hit
        /// point is divided by the cell size and floored: with CellSize 1, local (2.7, 0, 4.2)
        /// gives origin (2, 4).
        /// </summary>
        private void SetData(out Vector2Int gridOrigin, out Vector3 itemAnchoredPosition, out Dir dir, Vector3 worldPoint)
        {
            Vector3 hitposition = worldPoint;
            Vector3 relativeHitPosition = _inventoryGrid.ItemContainerTransform.InverseTransformPoint(hitposition);
            int width = _instancedItem.ItemData.width, height = _instancedItem.ItemData.height;
            float cellSize = _inventoryGrid.CellSize;

            Vector2Int rotationOffset;
            if (!_isTempItem)
            {
                dir = Dir.Up;
                gridOrigin = new Vector2Int(
                    Mathf.FloorToInt(relativeHitPosition.x / cellSize),
                    Mathf.FloorToInt(relativeHitPosition.z / cellSize));
            }
            else
            {
                // Temporary items use the same facing rule as EnableHighlightCell. Their default
                // origin is half the grid width (width 7 gives column 3) and the row
                // DistanceFromInventory, floored. The nearest UIInventoryTemporaryItem on this
                // object or a parent overrides that origin, since GetComponentsInParent lists from
                // this object upward.
                dir = height >= width ? Dir.Right : Dir.Up;
                gridOrigin = new Vector2Int(
                    Mathf.FloorToInt(_inventoryGrid.GridWidth / 2),
                    Mathf.FloorToInt(_inventoryTemporary.DistanceFromInventory));

                UIInventoryTemporaryItem[] components = gameObject.transform.GetComponentsInParent<UIInventoryTemporaryItem>();
                if (components.Length > 0)
                {
                    gridOrigin = components[0].GridOrigin;
                }
            }
            rotationOffset = _instancedItem.ItemData.GetRotationOffset(dir);
            // The anchored position is the origin cell's position on the grid's x/z plane plus
            // the rotation offset in cells. For example, an offset of (0, 2) with CellSize 0.5
            // adds (0, 0, 1).
            itemAnchoredPosition = _inventoryGrid.LocalPositionForCell(gridOrigin) +
                new Vector3(
                    rotationOffset.x,
                    0,
                    rotationOffset.y) * _inventoryGrid.CellSize;
        }

        /// <summary>
        /// Intersects the pointer ray with the y = 0 plane. Plane.Raycast returns false when the
        /// ray is parallel to the plane or points away from it, and then the hit is reported as
        /// zero.
        /// </summary>
        bool RaycastScreenPointToWorldPoint(Vector3 screenPt, out Vector3 hitPos)
        {
            Ray ray = ViewCamera.ScreenPointToRay(screenPt);

            float rayDist;
            if (_raycastPlane.Raycast(ray, out rayDist))
            {
                hitPos = ray.GetPoint(rayDist);
                return true;
            }
            hitPos = Vector3.zero;
            return false;
        }

        /// <summary>
        /// Same loot-state and control guards as OnMouseDrag; it only finishes a drag that this
        /// component started.
        /// </summary>
        private void OnMouseUp()
        {
            if (_inventoryManager.InventoryState == InventoryState.Loot || _inventoryManager.InventoryState == InventoryState.LootGrid) return;
            if (_cursorManager.GameControlState != ControlState.Gameplay) return;

            if (_isDragging)
            {
                StopDrag();
            }
        }

        /// <summary>
        /// Ends the drag through the handler, which reports whether the item can drop or left the
        /// grid. A drop or an out-of-bounds release without revert removes the shop object from the
        /// temporary inventory. Otherwise, and always when revert is true, the ghost is finished on
        /// revert and the 3D visuals and colliders come back.
        /// </summary>
        public void StopDrag(bool revert = false, bool isHighlightTemporary = true)
        {
            if (_isTempItem)
            {
                if (_inventoryTemporary.CanHighlightTemporaryPosition)
                {
                    _inventoryTemporary.CanHighlightTemporaryPosition = false;
                }
            }

            // Cleared before the handler call, so a later OnMouseUp cannot stop the same drag
            // again.
            _isCanDrag = false;
            _isDragging = false;
            bool canDrop;
            bool outOfBounds;
            _inventoryDragDropHandler.StoppedDragging(_inventoryGrid, _gridPlacedItem, revert, out canDrop, out outOfBounds, false, _isTempItem);
            _placementGhosting.IsItemOutsideGrid = false;

            if ((canDrop || outOfBounds) && !revert)
            {
                _inventoryTemporary.RemoveItem(_uiShopItem3D.gameObject, 0, false);
                _inventoryHighlighter.OnHighlightCell();
            }
            else
            {
                if (revert)
                {
                    _placementGhosting.FinishDrag();
                }
                if (_item3D)
                {
                    _item3D.OnShowVfxSmoke(true);
                }
                if (transform.childCount > 0)
                {
                    transform.GetChild(0).gameObject.SetActive(true);
                }

                transform.parent.GetComponentsInChildren<MeshRenderer>().ForEach(mesh => mesh.enabled = true);
                transform.parent.GetComponentsInChildren<MeshCollider>().ForEach(mesh => mesh.enabled = true);
                transform.parent.GetComponentsInChildren<BoxCollider>().ForEach(mesh => mesh.enabled = true);

                // Outside gameplay, the region switches to TemporaryInventory. The lock is lifted
                // around the disable/enable highlight pair and then set back.
                if (_cursorManager.GameControlState != ControlState.Gameplay && isHighlightTemporary)
                {
                    _inventoryMovement.CurrentRegion = Region.TemporaryInventory;
                    _inventoryTemporary.LockHighlight = false;
                    _inventoryTemporary.EmitDisableHighlight();
                    _inventoryTemporary.EmitEnableHighlight();
                    _inventoryTemporary.LockHighlight = true;
                }
            }

            // Temporary positions that no longer hold an item have their child objects cleared.
            if (_inventoryTemporary.UseInventoryTemporaryPosition)
            {
                foreach (PositionShop3DData data in _inventoryTemporary.TemporaryPositionData)
                {
                    if (data.item == null)
                    {
                        RGUtility.ClearChildren(data.transform, true);
                    }
                }
            }
        }

        /// <summary>
        /// Only the region guard applies here, not the control state, so the exit cleanup also runs
        /// outside gameplay.
        /// </summary>
        private void OnMouseExit()
        {
            if (_inventoryMovement.CurrentRegion == Region.TemporaryPosition)
            {
                return;
            }

            if (_isTempItem)
            {
                if (_inventoryTemporary.CanHighlightTemporaryPosition)
                {
                    _inventoryTemporary.CanHighlightTemporaryPosition = false;
                }
            }

            if (!_isTempItem)
            {
                // The slot is cleared only if it still points at this item, so a newer hover
                // target is not lost.
                if (_inventoryMovement.CurrentUIShopItem3D == _item3D)
                {
                    _inventoryMovement.CurrentUIShopItem3D = null;
                }
            }
            DisableHighlight();
            _cursorSetterManager.SetCursorDefault();
            InternalHideTooltip();

            // Exit is raised only after a matching hover.
            if (!_emission) return;
            _emission = false;
            eventOnMouseExit?.Invoke();
        }

        public void DisableHighlight()
        {
            // Pushes the current lock state before unhighlighting.
            _inventoryHighlighter.LockHighlight(_inventoryTemporary.LockHighlight);
            _inventoryHighlighter.Unhighlight();
        }

        /// <summary>
        /// Started by name, because string-based StopCoroutine in InternalHideTooltip only stops
        /// coroutines started with the string overload.
        /// </summary>
        protected IEnumerator DelayedShow()
        {
            yield return new WaitForSeconds(m_Delay);
            InternalShowTooltip();
        }

        void InternalShowTooltip()
        {
            if (!_isTooltipShown)
            {
                _isTooltipShown = true;
                OnTooltip(true);
            }
        }

        public void InternalHideTooltip()
        {
            StopCoroutine("DelayedShow");
            if (_isTooltipShown)
            {
                _isTooltipShown = false;
                OnTooltip(false);
            }
        }

        /// <summary>
        /// Each call with a positive delay starts a new DelayedShow. The _isTooltipShown flag
        /// prevents a double show, and the hide stops every running copy by name.
        /// </summary>
        public void EventInternalShowTooltip()
        {
            if (m_Delay > 0)
            {
                StartCoroutine("DelayedShow");
            }
            else
            {
                InternalShowTooltip();
            }
        }
    }
}
