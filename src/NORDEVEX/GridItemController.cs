/*
 * Turns Unity mouse callbacks on a placed inventory item's 3D object into hover cursors, grid
 * highlighting, delayed tooltips, drag start and drop, and a right-click context menu. The
 * inventory manager is resolved from the shared container in Awake and the other services in
 * Start, so the mouse handlers depend on Start having run. A drag takes three steps: OnMouseDown
 * arms it when the click hits the item's shape, OnMouseDrag starts it through
 * InventoryDragDropManager.Instance, and OnMouseUp stops it and tidies the temporary-position
 * cells. Tooltips appear through a coroutine started by name, so InternalHideTooltip can stop it
 * by the same name. Editor helpers size the origin, collider and gizmos to a footprint of
 * gridWidth by gridHeight unit cells.
 */
using System.Collections;
using NORDEVEX.UI;
using UnityEngine;
using VContainer;

namespace NORDEVEX
{
    public class GridItemController : MonoBehaviour
    {
        #region Definitions
        /// <summary>
        /// Cached shader property ID, so SetupRenderer does not look up the property by string for
        /// every renderer.
        /// </summary>
        protected static readonly int TextureOffsetID = Shader.PropertyToID("_TextureOffset");

        [SerializeField]
        protected Transform originTransform;

        [SerializeField]
        private bool gizmoGrid;
        [SerializeField]
        private int gridWidth = 1;
        [SerializeField]
        private int gridHeight = 1;

        [SerializeField]
        protected bool enableTooltips = false;

        /// <summary>
        /// Seconds to wait before a tooltip appears; a value of 0 makes EventInternalShowTooltip
        /// show it at once instead of starting DelayedShow.
        /// </summary>
        [SerializeField] [Tooltip("How long of a delay to expect before showing the tooltip.")] [Range(0f, 10f)]
        protected float m_Delay = .5f;

        [SerializeField]
        private bool enableTextureOffset;
        [SerializeField]
        private Vector2 itemTextureOffset;
        #endregion // Definitions

        #region Fields
        /// <summary>
        /// Every mouse handler dereferences this and its InventoryGrid, so it must be assigned
        /// before any input reaches the object.
        /// </summary>
        private GridPlacedItem placedItem;

        /// <summary>
        /// True only from the frame OnMouseDrag starts a drag until OnMouseUp ends it.
        /// </summary>
        private bool _isDragging;
        /// <summary>
        /// Guards show and hide, so OnTooltip runs once per change rather than once per call.
        /// </summary>
        private bool _isTooltipShown;

        /// <summary>
        /// Set by OnMouseEnter and cleared by OnMouseExit; OnMouseOver only does tooltip work while
        /// it is true.
        /// </summary>
        protected bool onPointerEnter;
        /// <summary>
        /// Set by OnMouseDown when the press hits the item and required by OnMouseDrag; OnMouseUp
        /// clears it only when a drag actually began.
        /// </summary>
        private bool _isCanDrag;

        protected ICursorSetterManager _cursorSetterManager;
        private IInventoryTooltipManager _tooltipManager;
        private IInventoryActionManager _inventoryActionManager;
        protected ICursorManager _cursorManager;
        private IInventoryManager _inventoryManager;
        private IInventoryDragDropHandler inventoryDragDropHandler;
        private IInventoryTemporary _inventoryTemporary;
        #endregion // Fields

        private Collider _collider;
        /// <summary>
        /// Base size recorded in Start; UpdateCollider always adds to this base, so repeated focus
        /// calls do not keep growing the box.
        /// </summary>
        private Vector3 _boxColliderOriginalSize;
        public bool IsTooltipShown => _isTooltipShown;
        public Transform OriginTransform => originTransform;
        public GridPlacedItem PlacedItem
        {
            get
            {
                return placedItem;
            }

            set
            {
                placedItem = value;
            }
        }
        public float TooltipDelay { get { return m_Delay; } set { m_Delay = value; } }

        #region Unity Methods
        protected virtual void Awake()
        {
            _inventoryManager = CoreLifetimeScope.SharedContainer.Resolve<IInventoryManager>();
        }

        // Start is called before the first frame update
        private void Start()
        {
            _cursorSetterManager = CoreLifetimeScope.SharedContainer.Resolve<ICursorSetterManager>();
            _tooltipManager = CoreLifetimeScope.SharedContainer.Resolve<IInventoryTooltipManager>();
            _inventoryActionManager = CoreLifetimeScope.SharedContainer.Resolve<IInventoryActionManager>();
            _cursorManager = CoreLifetimeScope.SharedContainer.Resolve<ICursorManager>();
            inventoryDragDropHandler = CoreLifetimeScope.SharedContainer.Resolve<IInventoryDragDropHandler>();
            _inventoryTemporary = CoreLifetimeScope.SharedContainer.Resolve<IInventoryTemporary>();
            // Any collider type works with SetInteractability, but only a BoxCollider has its size
            // recorded for UpdateCollider.
            _collider = GetComponent<Collider>();
            if (_collider is BoxCollider collider)
            {
                _boxColliderOriginalSize = collider.size;
            }
            
            ApplyTextureOffset();

        }

        public void BeforeRender()
        {
            ApplyTextureOffset();
        }

        public void ApplyTextureOffset()
        {
            if (enableTextureOffset)
            {
                // Includes a MeshRenderer on originTransform itself as well as on its active
                // children.
                var renderers = originTransform.GetComponentsInChildren<MeshRenderer>();
                SetupRenderer(renderers);
            }
        }

        public void SetupRenderer(MeshRenderer[] renderers)
        {
            if (enableTextureOffset)
            {
                foreach (var r in renderers)
                {
                    // SetPropertyBlock replaces whatever block the renderer held, so any other
                    // per-renderer properties are dropped and only the texture offset remains.
                    var mpb = new MaterialPropertyBlock();
                    mpb.SetVector(TextureOffsetID, itemTextureOffset);
                    r.SetPropertyBlock(mpb);
                }
            }

		}

        /// <summary>
        /// Allow collider raycast
        /// </summary>
        public void SetInteractability(bool enable)
        {
            if (_collider)
            {
                _collider.enabled = enable;
            }
        }

        public void UpdateCollider(bool isFocused)
        {
            if (_collider != null)
            {
                if (_collider is BoxCollider collider)
                {
                    // Focusing adds 0.1 to the height only, e.g. an original size of (1, 0.25, 1)
                    // becomes (1, 0.35, 1); unfocusing restores the original size.
                    collider.size = _boxColliderOriginalSize + (isFocused ? new Vector3(0, 0.1f, 0) : new Vector3(0, 0, 0));
                }
            }
        }
        #endregion // Unity Methods

        public void AlignOrigin()
        {
            // Centres the origin on the footprint, e.g. a 2 by 3 item gives (1, 0, 1.5).
            originTransform.transform.localPosition = new Vector3(gridWidth * .5f, 0f, gridHeight * .5f);
        }

        public void AlignCollider()
        {
            BoxCollider collider = GetComponent<BoxCollider>();
            if (collider == null)
            {
                Debug.Log("Need a box collider component");
                return;
            }

            // The box covers the footprint and is 0.25 tall with its bottom at y = 0; a 2 by 1
            // item gets center (1, 0.125, 0.5) and size (2, 0.25, 1).
            collider.center = new Vector3(gridWidth * .5f, 0.125f, gridHeight * .5f);
            collider.size = new Vector3(gridWidth, 0.25f, gridHeight);
        }

        /// <summary>
        /// Moves the origin vertically so the first renderer's mesh bounds centre sits at this
        /// transform's y = 0; x and z are kept. Any renderer that is neither a MeshRenderer nor a
        /// SkinnedMeshRenderer leaves boundsCenter at zero, which leaves y as it is.
        /// </summary>
        public void AlignArmoryOrigin()
        {
            Vector3 boundsCenter = Vector3.zero;

            var renderer = originTransform.GetComponentInChildren<Renderer>();
            if (renderer != null)
            {
                if (renderer is MeshRenderer meshRenderer)
                {
                    var meshFilter = meshRenderer.GetComponent<MeshFilter>();
                    // Moves the mesh-space bounds centre into world space and then into this
                    // object's local space, so the y offset is measured in the same frame as the
                    // origin's local position.
                    var worldCenter = meshFilter.transform.TransformPoint(meshFilter.sharedMesh.bounds.center);
                    boundsCenter = transform.InverseTransformPoint(worldCenter);
                }
                else if (renderer is SkinnedMeshRenderer skinnedRenderer)
                {
                    var worldCenter = skinnedRenderer.transform.TransformPoint(skinnedRenderer.sharedMesh.bounds.center);
                    boundsCenter = transform.InverseTransformPoint(worldCenter);
                }

                originTransform.transform.localPosition =
                    new Vector3(originTransform.transform.localPosition.x, originTransform.transform.localPosition.y - boundsCenter.y, originTransform.transform.localPosition.z);
            }
        }

        private void OnDrawGizmos()
        {
            if (gizmoGrid)
            {
                for (int i = 0; i < gridWidth; ++i)
                {
                    for (int j = 0; j < gridHeight; ++j)
                    {
                        Gizmos.color = Color.blue;
                        // One unit cube per cell, inset to 0.95 so neighbouring cells stay visibly
                        // separate.
                        Gizmos.DrawWireCube(new Vector3(i + 0.5f, 0.1f, j + 0.5f), new Vector3(0.95f, 0.2f, 0.95f));
                    }
                }
            }
        }

        protected virtual void OnMouseEnter()
        {
            // Hover handling is ignored outside gameplay control and while any drag is in
            // progress.
            if(_cursorManager.GameControlState != ControlState.gameplay)
                return;

			if (inventoryDragDropHandler.IsDragging)
                return;

            // The cursor follows the grid's hit test at the mouse position, not just the collider
            // hit, so empty parts of the collider show the normal cursor.
            var hasItem = PlacedItem.InventoryGrid.HasPlacedItemAtScreenPosition(Input.mousePosition);
            _cursorSetterManager.SetCursor(hasItem ? CursorState.Hover : CursorState.Normal);
			PlacedItem.InventoryGrid.InventoryHighlighter.UpdateHighlight(Input.mousePosition);
            onPointerEnter = true;
            // Does nothing when tooltips are disabled; otherwise the tooltip appears at once or
            // after m_Delay.
            EventInternalShowTooltip();
        }

        protected virtual void OnMouseExit()
        {
            if (_cursorManager.GameControlState != ControlState.gameplay)
                return;

            if (inventoryDragDropHandler.IsDragging)
                return;

            _cursorSetterManager.SetCursor(CursorState.Normal);

            PlacedItem.InventoryGrid.InventoryHighlighter.UpdateHighlight(Input.mousePosition);
			
            onPointerEnter = false;

            if (enableTooltips)
			{
				InternalHideTooltip();
			}
        }

		protected virtual void OnMouseUp()
		{
			if (_cursorManager.GameControlState != ControlState.gameplay)
				return;

            if (_isDragging)
            {
                _isDragging = false;
                placedItem.IsDrag = false;
                _isCanDrag = false;
                // Passes the item and its grid to the drag manager to finish the drop; both out
                // results are discarded.
                InventoryDragDropManager.Instance.StoppedDragging(placedItem.InventoryGrid, placedItem, false, out _, out _, true, false);
                _cursorSetterManager.SetCursor(CursorState.Normal);

                // With temporary positions in use, every cell is cleared when there is no
                // temporary weapon; otherwise only empty cells lose their child objects.
                if (_inventoryTemporary.UseInventoryTemporaryPosition)
                {
                    if(!_inventoryTemporary.HaveTemporaryWeapon)
                    {
                        _inventoryTemporary.ClearAllPosition();
                    }
                    else
                    {
					    foreach (var gridCell in _inventoryTemporary.TemporaryPositionData)
					    {
						    if(gridCell.item == null)
						    {
							    global::RGUtility.ClearChildren(gridCell.transform, true);
						    }
					    }
                    }
				}
            }

			// Runs on every mouse-up during gameplay, even without a drag, releasing the lock set
			// by OnMouseDrag or OnContextMenu.
			_tooltipManager.LockTooltip(placedItem, false);
		}

		protected virtual void OnMouseDrag()
		{
			if (_cursorManager.GameControlState != ControlState.gameplay)
				return;

            // While the handler reports an active drag, this only keeps the grab cursor and never
            // starts a second drag.
            if (inventoryDragDropHandler.IsDragging)
            {
				_cursorSetterManager.SetCursorHandGrab();
				return;
			}

            // A drag starts only when the tooltip manager allows it and the preceding mouse-down
            // hit the item.
            if (!_tooltipManager.CanStartDrag) return;

            if (! _isCanDrag)
            	return;

			_isDragging = true;
			placedItem.IsDrag = true;
			PlacedItem.InventoryGrid.InventoryHighlighter.Unhighlight();
			InventoryDragDropManager.Instance.StartedDragging(PlacedItem.InventoryGrid, placedItem, null);

			if (enableTooltips)
			{
				var tooltipManager = CoreLifetimeScope.SharedContainer.Resolve<IInventoryTooltipManager>();
				// Hides this item's tooltip and locks it for this item until OnMouseUp releases
				// it.
				tooltipManager.ResolveTooltip(placedItem.ItemData)?.Hide(false);
				tooltipManager.LockTooltip(placedItem, true);
			}
		}

		protected virtual void OnMouseOver()
		{
			if (_cursorManager.GameControlState != ControlState.gameplay)
				return;

            if (inventoryDragDropHandler.IsDragging)
                return; 
            
            PlacedItem.InventoryGrid.InventoryHighlighter.UpdateHighlight(Input.mousePosition);

			if (_tooltipManager.CanActivateContextMenu(placedItem))
			{
				// Mouse button 1 is the right button; the press must also fall on the item's
				// shape, not just its collider.
				if (Input.GetMouseButtonDown(1) && placedItem.HitTestScreenPoint(Input.mousePosition))
				{
					OnContextMenu();
				}
			}

			if (!inventoryDragDropHandler.IsDragging)
			{
				// The hover cursor is not used while a context menu is open.
				var hasItem = this.PlacedItem.InventoryGrid.HasPlacedItemAtScreenPosition(Input.mousePosition) && !_tooltipManager.IsShowingContextMenu;
				_cursorSetterManager.SetCursor(hasItem ? CursorState.Hover : CursorState.Normal);
			}

			if (onPointerEnter && enableTooltips)
			{
				if(this.PlacedItem.HitTestScreenPoint(Input.mousePosition))
				{
					// Called every frame while the pointer is over the item, so several
					// DelayedShow runs can be waiting; the _isTooltipShown guard lets only the
					// first one that finishes show the tooltip.
					StartCoroutine("DelayedShow");
				}
				else
				{
					InternalHideTooltip();
				}
			}
        }

        protected virtual void OnMouseDown()
        {
            if (inventoryDragDropHandler.IsDragging)
                return;

            // In the Enhancement state a click goes to the action manager instead of arming a
            // drag.
            if(_inventoryManager.InventoryState == InventoryState.Enhancement)
            {
                _inventoryActionManager.HandlePlacedItemClick(placedItem);
                return;
            }

            if (placedItem.HitTestScreenPoint(Input.mousePosition))
            {
                _isCanDrag = true;

                // Records the pressed item and, when temporary positions are used, builds cells
                // for it; OnMouseUp clears or trims these after a drag.
                _inventoryTemporary.CurrentGridPlaceItem = PlacedItem.gameObject;

                if(_inventoryTemporary.UseInventoryTemporaryPosition)
				{
                    _inventoryTemporary.CreateGridCell(placedItem.InstancedItem);
				}
            }
        }

		private void OnTooltip(bool show)
		{
			if (placedItem)
			{
				placedItem.ShowTooltip(show);
			}
		}

		protected IEnumerator DelayedShow()
		{
			// WaitForSeconds uses scaled time, so with a time scale of 0 the tooltip waits until
			// time resumes.
			yield return new WaitForSeconds(m_Delay);
			InternalShowTooltip();
		}

		protected void InternalShowTooltip()
		{
			if (!_isTooltipShown)
			{
				_isTooltipShown = true;
				OnTooltip(true);
			}
		}

		protected void InternalHideTooltip()
		{
			// Stops a pending delayed show first, so a coroutine still waiting cannot reopen the
			// tooltip after the pointer leaves.
			StopCoroutine("DelayedShow");

			if (_isTooltipShown)
			{
				_isTooltipShown = false;
				OnTooltip(false);
			}
		}

		public void EventInternalHideTooltip()
		{
			InternalHideTooltip();
		}

		public void EventInternalShowTooltip()
		{
			if (enableTooltips)
			{
                // A zero or negative delay shows the tooltip immediately; 0.5 waits half a second.
                if (m_Delay > 0)
                {
                    StartCoroutine("DelayedShow");
                    return;
                }

                InternalShowTooltip();
            }
		}

        private void OnContextMenu()
        {
            var manager = CoreLifetimeScope.SharedContainer.Resolve<IInventoryTooltipManager>();
            var tooltip = manager.ResolveTooltip(PlacedItem.ItemData);
            // Items without a tooltip, and any item in the Crafting state, get no context menu.
            if (tooltip == null)
                return;

            if(_inventoryManager.InventoryState == InventoryState.Crafting)
                return;

            // Shows the tooltip with its context menu, then locks both the highlight and the
            // tooltip to this item; OnMouseUp later calls LockTooltip(false).
            PlacedItem.ShowTooltip(true);
			tooltip.EnabledContextMenu();

            PlacedItem.InventoryGrid.InventoryHighlighter.LockHighlight(placedItem);

			manager.LockTooltip(PlacedItem, true);
        }
    }
}
