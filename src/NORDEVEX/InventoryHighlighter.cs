/*
 * Draws the hover, empty-cell, adjacency, pinned and combine highlights over a 3D inventory grid,
 * and bakes each item's footprint into textures that the highlight shader samples. Hover input
 * enters through the UpdateHighlight overloads. They find the grid cell and choose either the item
 * in it or the empty cell, then call Highlight or HighlightCell. Highlight calls
 * HighlightAdjacentRule and CreateHighlight, and both end in a CreateTexture overload that draws
 * cell meshes through an orthographic command buffer into a shape mask and, optionally, a blurred
 * copy. A shared lock flag makes the show and hide calls that check it do nothing, so a context
 * menu can freeze the current highlight. Pinned and combine highlights keep their own objects and
 * textures and are recoloured when the combiner raises its update event.
 */
using System;
using System.Collections.Generic;
using DuloGames.UI;
using UnityEngine;
using UnityEngine.Rendering;
using VContainer;

namespace NORDEVEX
{
    /// <summary>
    /// Component that owns every highlight object under the target grid's item container and the
    /// off-screen textures they display. Services are resolved in Initialization rather than
    /// injected into fields.
    /// </summary>
    public class InventoryHighlighter : MonoBehaviour,IInventoryHighlighter
    {
        /// <summary>
        /// Grid that supplies screen-to-cell conversion, cell-to-local positions, item lookup by
        /// cell and the parent transform for every spawned highlight.
        /// </summary>
        [SerializeField]
        protected NORDEVEX.UI.InventoryGrid targetInventory;
        /// <summary>
        /// Instantiated for the hover highlight, the adjacent highlight, the pin and each combine
        /// entry; its root must carry a MeshRenderer, because every one of those paths calls
        /// GetComponent&lt;MeshRenderer&gt;.
        /// </summary>
        [SerializeField]
        private GameObject highlightPrefab;
        /// <summary>
        /// Needs a Renderer on its root; its material colour is rewritten by UpdateMaterialCell.
        /// </summary>
        [SerializeField]
        private GameObject highlightCellPrefab;
        /// <summary>
        /// Used only as a blit destination, when blitShapeMaskToRenderTexture or
        /// blitBlurToRenderTexture is set.
        /// </summary>
        [SerializeField]
        private RenderTexture renderTexture;
        /// <summary>
        /// When true, ConfigPropertyBlock writes a colour into the hover block; when false it
        /// clears the block, so the material's own colour applies.
        /// </summary>
        [Header("Style Config")]
        [SerializeField]
        private bool useCustomHighlightColor;
        /// <summary>
        /// Hover colour when custom colouring is on, and the empty-cell colour while the inventory
        /// is in the Picking state.
        /// </summary>
        [ColorUsage(true, true)]
        [SerializeField]
        protected Color customHighlightColor;
        [ColorUsage(true, true)]
        [SerializeField]
        private Color adjacentHighlightColor;
        /// <summary>
        /// Replaces the custom colour while Picking if the combiner reports that no other item can
        /// combine with the hovered one.
        /// </summary>
        [ColorUsage(true, true)]
        [SerializeField]
        private Color itemCanNotCombineHighlightColor;
        /// <summary>
        /// Pinned and combine highlights start with the combinable colour and switch to this one
        /// when the combiner event reports true.
        /// </summary>
        [ColorUsage(true, true)]
        [SerializeField]
        private Color itemCanCombineHighlightColor;
        [ColorUsage(true, true)]
        [SerializeField]
        private Color itemCombinableHighlightColor;
        /// <summary>
        /// End colour for the forward blend in UpdateColorPinnedPlacedItem and start colour for the
        /// reverse blend.
        /// </summary>
        [ColorUsage(true, true)]
        [SerializeField]
        private Color itemCombinationCompletedHighlightColor;
        /// <summary>
        /// Rotation of the virtual capture camera that CreateTexture builds its view matrix from.
        /// </summary>
        [SerializeField]
        private Vector3 eulerRotation;
        /// <summary>
        /// Local Y lift for the hover, pin and combine highlights and the empty-cell marker; the
        /// adjacent highlight uses the lower adjacentHighlightYPos, so by default the two sit on
        /// different planes.
        /// </summary>
        [SerializeField]
        protected float highlightYPos = 0.1f;
        [SerializeField]
        private float adjacentHighlightYPos = 0.05f;
        /// <summary>
        /// The blur pass only runs when enableBlurRendering is set; otherwise outputBlurRT keeps
        /// whatever an earlier bake left there, or null.
        /// </summary>
        [Header("Renders")]
        [SerializeField]
        private bool enableBlurRendering;
        [SerializeField]
        private bool enableShapeMaskRendering;
        [SerializeField]
        private bool blitShapeMaskToRenderTexture;
        [SerializeField]
        private bool blitBlurToRenderTexture;
        [SerializeField]
        private Material renderMaterial;
        [SerializeField]
        private Material blurMaterial;
        /// <summary>
        /// Applied once, source to first temporary, before the blur ping-pong passes in
        /// RenderBlurTexture.
        /// </summary>
        [SerializeField]
        private Material invertMaterial;
        /// <summary>
        /// Drawn once per occupied cell of the baked footprint, each draw with its own link-flag
        /// vector.
        /// </summary>
        [SerializeField]
        private Mesh renderMesh;
        [Header("Color Cell")]
        [SerializeField]
        protected Color unLockCell;
        [SerializeField]
        protected Color lockCell;
        /// <summary>
        /// Flicker values reach the shader through ConfigFlickerPropertyBlock; only the pinned and
        /// combine highlights receive them.
        /// </summary>
        [Header("Flicker combine Config")]
        [SerializeField]
        private bool enableFlickerCanCombine = true;
        [SerializeField]
        private float flickerSpeed = 1f;
        [SerializeField]
        private Vector2 flickerRange = new Vector2(0.75f, 1f);
        [SerializeField]
        private Vector2 flickerAlphaRange = new Vector2(0.00f, 0.5f);
        /// <summary>
        /// Capture camera setup: the camera sits at viewTranslation + lookVector with
        /// eulerRotation, and the ortho near and far planes are clipNear and clipFar.
        /// </summary>
        [Header("Render Matrix")]
        [SerializeField]
        private Vector3 viewTranslation = Vector3.zero;
        [SerializeField]
        private Vector3 lookVector = new Vector3(0f,1f,0f);
        [SerializeField]
        private Vector3 objectTranslation = Vector3.zero;
        [SerializeField]
        private float clipNear = 0.01f;
        [SerializeField]
        private float clipFar = 100f;
        /// <summary>
        /// Pixels per grid cell in the baked textures; a 2 by 3 footprint yields a 256 by 384 mask
        /// at the default 128.
        /// </summary>
        [SerializeField]
        private int cellSize = 128;
        [SerializeField]
        private float objectScale = 1f;
        /// <summary>
        /// Blur iteration count, compared as a float in the loop: 1 gives one blit, and 2.5 gives
        /// passes 1, 2 and 3 because i &lt; 3.5.
        /// </summary>
        [SerializeField]
        private float pass = 1f;
        /// <summary>
        /// Each pass sets _offset to 0.5 + i * blurStep, so at 0.25 the passes use 0.75, 1.0, 1.25
        /// and so on.
        /// </summary>
        [SerializeField]
        private float blurStep = 0.25f;
        
        /// <summary>
        /// Shared by both CreateTexture overloads; it is created in Start or HighlightCell, so a
        /// bake requested before either has run has no buffer to record into.
        /// </summary>
        private CommandBuffer cmd;
        
        #region HighlightObject

        public NORDEVEX.UI.GridPlacedItem CurrentHighlightedItem => _highlightPlacedItem;
        
        public bool UseCustomHighlightColor
        {
            get => useCustomHighlightColor;
            set => useCustomHighlightColor = value;
        }

        /// <summary>
        /// Reused across bakes: each CreateTexture releases the previous mask, and each blur run
        /// releases the previous blur, before allocating new ones.
        /// </summary>
        private OutputTextures _outputTextures;
        private OutputTextures _outputAdjacentTextures;
        
        private GameObject _highlightObject;
        private Material _highlightMaterial;
        private MeshRenderer _highlightRenderer;
        private MaterialPropertyBlock _highlightMPB;
        
        protected GameObject _highlightCellObject;
        protected Renderer _highlightCellRenderer;
        /// <summary>
        /// Last grid position given to UpdateTransform, whether or not an item was there;
        /// OnHighlightCell and ActiveHideTooltip re-run the hover from it.
        /// </summary>
        protected Vector2Int _highlightCellPosition;

        public GameObject HighlightCellObject => _highlightCellObject;
        
        private GameObject _highlightAdjacentObject;
        private MeshRenderer _highlightAdjacentRenderer;
        private MaterialPropertyBlock _highlightAdjacentMPB;
        
        /// <summary>
        /// Item currently shown by the hover highlight; null means nothing is highlighted, and
        /// HideToolTip and the drag and click handlers do nothing then.
        /// </summary>
        protected NORDEVEX.UI.GridPlacedItem _highlightPlacedItem;
        /// <summary>
        /// Origin and direction recorded at the last CreateHighlight, used by Highlight and
        /// UpdateHighlightCell to skip redundant rebakes of an item that has not moved or turned.
        /// </summary>
        protected Vector2Int _highlightPosition;
        private Dir _highlightDirection;
        /// <summary>
        /// When set, the UpdateHighlight overloads taking a screen point or grid position,
        /// Unhighlight, UnhighlightCell, Highlight and HighlightCell all return at once.
        /// </summary>
        private bool _lockHighlight;
        #endregion

        #region PinHighlightObject

        /// <summary>
        /// Only one pin exists at a time; Pin destroys and releases the previous pin before
        /// building the next.
        /// </summary>
        private NORDEVEX.UI.GridPlacedItem _pinnedPlacedItem;
        private OutputTextures _pinnedOutputTextures;
        private GameObject _pinnedHighlightObject;
        private MaterialPropertyBlock _pinnedPlacedItemMPB;
        private MeshRenderer _pinnedHighlightRenderer;
        /// <summary>
        /// Created over the pin renderer in Pin and disposed in UnPin; UpdateColorPinnedPlacedItem
        /// writes through its InstancedMaterial.
        /// </summary>
        private InstancedMaterialHelper _pinnedHelper;
        #endregion

        #region Dependency Injection

        protected IInventoryMovement _inventoryMovement;
        protected IInventoryManager _inventoryManager;
        private ICursorManager _cursorManager;
        private IInventoryActionManager _inventoryActionManager;
        protected ISoundPlayer _soundPlayer;
        private UI.IInventoryTemporary _inventoryTemporary;
        private UI.IInventoryTemporaryMovement _inventoryTemporaryMovement;
        private UI.ITooltip _tooltip;
        private IInventoryCombiner _inventoryCombiner;
        #endregion

        private bool isShowingTooltip;
        /// <summary>
        /// Guards Initialization so the Awake call and any earlier external call resolve services
        /// and subscribe to events only once.
        /// </summary>
        private bool _initialized = false;
        /// <summary>
        /// One footprint to bake; in HighlightAdjacentRule gridOrigin is relative to the hovered
        /// item, which itself sits at zero.
        /// </summary>
        [Serializable]
        public struct GridPlaceItemData
        {
            public Dir dir;
            public InventoryItemData itemData;
            public Vector2Int gridOrigin;
        }
        
        /// <summary>
        /// Extra highlighted items, one entry each, toggled by PinAnotherPlaceItemCombine and
        /// cleared by UnPin, ClearAnotherPlaceItemCombine and OnDestroy.
        /// </summary>
        private List<AnotherPlaceItemCombine> _anotherPlaceItemCombines = new List<AnotherPlaceItemCombine>();
        public struct AnotherPlaceItemCombine
        {
            public NORDEVEX.UI.GridPlacedItem placedItem;
            public OutputTextures outputTextures;
            public GameObject highlightObject;
            public MeshRenderer renderer;
        }

        public List<AnotherPlaceItemCombine> AnotherPlaceItemCombines => _anotherPlaceItemCombines;

        /// <summary>
        /// Pair of baked textures owned by one highlight; either may be null when the matching
        /// rendering flag is off.
        /// </summary>
        public class OutputTextures
        {
            public RenderTexture outputShapeMaskRT;
            public RenderTexture outputBlurRT;
            
            /// <summary>
            /// Unity's object bool check treats null and destroyed textures alike, so calling
            /// Release twice, or on an empty instance, is harmless.
            /// </summary>
            public void Release()
            {
                if (outputBlurRT)
                {
                    outputBlurRT.Release();
                    outputBlurRT = null;
                }

                if (outputShapeMaskRT)
                {
                    outputShapeMaskRT.Release();
                    outputShapeMaskRT = null;
                }
            }
        }
        
        /// <summary>
        /// Awake runs Initialization so the highlight objects exist before any other component's
        /// Start can call into this one.
        /// </summary>
        private void Awake()
        {
            Initialization();
        }

        /// <summary>
        /// Virtual and idempotent, so a caller that needs the highlighter before its Awake can run
        /// it early.
        /// </summary>
        public virtual void Initialization()
        {
            if (_initialized)
            {
                return;
            }
            _initialized = true;
            _soundPlayer = CoreLifetimeScope.SharedContainer.Resolve<ISoundPlayer>();
            _inventoryMovement = CoreLifetimeScope.SharedContainer.Resolve<IInventoryMovement>();
            _inventoryManager = CoreLifetimeScope.SharedContainer.Resolve<IInventoryManager>();
            _inventoryActionManager = CoreLifetimeScope.SharedContainer.Resolve<IInventoryActionManager>();
            _cursorManager = CoreLifetimeScope.SharedContainer.Resolve<ICursorManager>();
            _inventoryTemporary = CoreLifetimeScope.SharedContainer.Resolve<UI.IInventoryTemporary>();
            _inventoryTemporaryMovement = CoreLifetimeScope.SharedContainer.Resolve<UI.IInventoryTemporaryMovement>();
            _tooltip = CoreLifetimeScope.SharedContainer.Resolve<UI.ITooltip>();
            _inventoryCombiner = CoreLifetimeScope.SharedContainer.Resolve<IInventoryCombiner>();
            // These handlers read _highlightPlacedItem when the events fire, so drags and clicks
            // act on whatever is hovered at that moment.
            _inventoryMovement.eventCheckEventCombine += CheckEventCombine;
            _inventoryMovement.eventStartDrag += OnStartDrag;
            _inventoryCombiner.OnUpdateUICombine += UpdateColorHighlightCombine;

            // The texture holders must exist before any CreateHighlight or CreateHighlightAdjacent
            // call, since both hand them to CreateTexture.
            _outputTextures = new OutputTextures();
            _outputAdjacentTextures = new OutputTextures();
            InitHighlightObject();
            InitHighlightAdjacentObject();
            InitHighlightCellObject();

        }

        /// <summary>
        /// Builds the buffer used by CreateTexture; HighlightCell also creates it lazily if it is
        /// still null.
        /// </summary>
        private void Start()
        {
            cmd = new CommandBuffer();
        }

        /// <summary>
        /// Spawned hidden under the item container, so its localPosition is in grid units;
        /// UpdateTransform and UpdateMaterialCell depend on that.
        /// </summary>
        private void InitHighlightCellObject()
        {
            _highlightCellObject = 
                Instantiate(highlightCellPrefab,targetInventory.ItemContainerTransform);
            _highlightCellRenderer = _highlightCellObject.GetComponent<Renderer>();
            _highlightCellObject.SetActive(false);
        }
        
        private void InitHighlightObject()
        {
            _highlightObject = Instantiate(highlightPrefab, targetInventory.ItemContainerTransform);
            _highlightRenderer = _highlightObject.GetComponent<MeshRenderer>();
            _highlightObject.SetActive(false);
            _highlightMPB = new MaterialPropertyBlock();
        }

        /// <summary>
        /// A second instance of the same prefab, renamed so it can be told apart from the hover
        /// instance in the hierarchy.
        /// </summary>
        private void InitHighlightAdjacentObject()
        {
            _highlightAdjacentObject = Instantiate(highlightPrefab, targetInventory.ItemContainerTransform);
            _highlightAdjacentObject.name = "Adjacent Highlight";
            _highlightAdjacentRenderer = _highlightAdjacentObject.GetComponent<MeshRenderer>();
            _highlightAdjacentObject.SetActive(false);
            _highlightAdjacentMPB = new MaterialPropertyBlock();
        }
        
        /// <summary>
        /// A screen point outside the grid clears the item highlight but leaves the cell marker as
        /// it was.
        /// </summary>
        public void UpdateHighlight(Vector2 screenPoint)
        {
            if (_lockHighlight)
            {
                return;
            }
            // For a point on the grid, UpdateHighlightCell decides between the item highlight and
            // the empty-cell marker.
            if (targetInventory.ConvertScreenPointToGridPosition(screenPoint, out var gridPos))
            {
                UpdateHighlightCell(gridPos);
                return;
            }
            Unhighlight();
        }

        public void UpdateHighlight(Vector2Int gridPosition)
        {
            if (_lockHighlight)
            {
                return;
            }
            UpdateHighlightCell(gridPosition);
        }

        /// <summary>
        /// Hovers a known item directly, with the same dedupe, tooltip and sound steps as the item
        /// branch of UpdateHighlightCell but without its Combing and Equipment checks or the lock
        /// check.
        /// </summary>
        public void UpdateHighlight(NORDEVEX.UI.GridPlacedItem placedItem)
        {
            // Same item, same origin: nothing to redo.
            if (placedItem != null && placedItem == _highlightPlacedItem && _highlightPosition == placedItem.GridOrigin) return;
            // Moves the cell marker to the item origin too, so a later OnHighlightCell starts from
            // here.
            UpdateTransform(placedItem.GridOrigin);
            if (placedItem != null)
            {
                UnhighlightCell();
                if (placedItem != _highlightPlacedItem)
                {
                    HideToolTip(false);
                }
                Highlight(placedItem);
                if (placedItem.InstancedItem != _lastHighlightItem)
                {
                    _lastHighlightItem = placedItem.InstancedItem;
                    _soundPlayer.PlayUISound(GameSoundID.hover_01);
                }
            }
        }
        
        /// <summary>
        /// Last item that played the hover sound; UpdateHighlightCell resets it to null on an empty
        /// cell, so returning to the same item replays the sound.
        /// </summary>
        protected InstancedItem _lastHighlightItem;
        /// <summary>
        /// Hover logic for one cell: it does nothing while combining or in the Equipment region; an
        /// occupied cell highlights its item; an empty in-grid cell shows the marker; a cell
        /// outside the grid hides both.
        /// </summary>
        public virtual void UpdateHighlightCell(Vector2Int gridPos)
        {
            if (_inventoryManager.InventoryState == InventoryState.Combing)
            {
                return;
            }
            if (_inventoryMovement.CurrentRegion == Region.Equipment)
            {
                return;
            }
            var cell = targetInventory.FirstItemAtPosition(gridPos);
            // Skips work only when the item and its origin are both unchanged; a moved item falls
            // through and is re-highlighted.
            if (cell != null && cell == _highlightPlacedItem && _highlightPosition == cell.GridOrigin) return;
            // Runs for every cell, so the marker position and _highlightCellPosition follow the
            // pointer even while an item is shown.
            UpdateTransform(gridPos);
            if (cell != null)
            {
                UnhighlightCell();
                if (cell != _highlightPlacedItem)
                {
                    // Hides the previous item's tooltip only when the hovered item changes, so
                    // staying on one item keeps its tooltip.
                    HideToolTip(false);
                }
                Highlight(cell);
                if (cell.InstancedItem != _lastHighlightItem)
                {
                    _lastHighlightItem = cell.InstancedItem;
                    _soundPlayer.PlayUISound(GameSoundID.hover_01);
                }
            }
            else
            {
                Unhighlight();
                _lastHighlightItem = null;
                // Grid.Contains is checked before HighlightCell, because UpdateMaterialCell
                // indexes the grid at this position.
                if (targetInventory.Grid.Contains(gridPos))
                {
                    HighlightCell(gridPos);
                }
                else
                {
                    UnhighlightCell();
                }
            }
        }

        /// <summary>
        /// Grid coordinates map straight to local X and Z, one unit per cell: cell (3, 5) becomes
        /// local (3, highlightYPos, 5).
        /// </summary>
        protected virtual void UpdateTransform(Vector2Int gridPos)
        {
            _highlightCellObject.transform.localPosition =
                new Vector3(gridPos.x , highlightYPos, gridPos.y);
            _highlightCellObject.transform.localScale = new Vector3(1f, 1f, 1f);

            _highlightCellPosition = gridPos;
        }

        /// <summary>
        /// Recovers the cell from the marker's local position and colours it: locked cells take
        /// lockCell, then Picking takes customHighlightColor, and otherwise unLockCell.
        /// </summary>
        protected virtual void UpdateMaterialCell()
        {
            var pos = _highlightCellObject.transform.localPosition;
            // Flooring undoes UpdateTransform: local (3, 0.1, 5) gives back cell (3, 5). The index
            // on the next line assumes the marker is on a cell inside the grid.
            var gridPos = Vector2Int.FloorToInt(new Vector2(pos.x, pos.z));
            if (targetInventory.Grid[gridPos].IsLocked)
            {
                // Writing through Renderer.material gives this renderer its own material instance,
                // separate from the prefab's.
                _highlightCellRenderer.material.SetColor("_Color",lockCell);
            }
            else if (_inventoryManager.InventoryState == InventoryState.Picking)
            {
                _highlightCellRenderer.material.SetColor("_Color",customHighlightColor);
            }
            else
            {
                _highlightCellRenderer.material.SetColor("_Color",unLockCell);
            }
        }
        
        /// <summary>
        /// HideToolTip runs before _highlightPlacedItem is cleared, because it does nothing once
        /// the item is null.
        /// </summary>
        public void Unhighlight()
        {
            if(_lockHighlight) return;
            if (_highlightObject)
            {
                _highlightObject.SetActive(false);
            }
            if(_highlightAdjacentObject)
            {
                _highlightAdjacentObject.SetActive(false);
            }
            HideToolTip(false);
            _highlightPlacedItem = null;
        }
        
        public void UnhighlightCell()
        {
            if(_lockHighlight) return;
            if (_highlightCellObject)
            {
                _highlightCellObject.SetActive(false);
            }
        }

        /// <summary>
        /// Hover colouring: with custom colour on, or forced, it chooses the can-not-combine or
        /// custom colour; otherwise the block is cleared so the material colour shows.
        /// </summary>
        private void ConfigPropertyBlock(MaterialPropertyBlock mpb, OutputTextures outputTextures, bool forceCustomColor)
        {
            if (useCustomHighlightColor | forceCustomColor)
            {
                // The red-flag case needs all three: an item is highlighted, the state is Picking,
                // and the combiner finds no other item combinable with it.
                if (_highlightPlacedItem != null && _inventoryManager.InventoryState == InventoryState.Picking &&
                    !_inventoryCombiner.CheckAnotherItemCombinable(_highlightPlacedItem.InstancedItem))
                {
                    mpb.SetColor("_Color", itemCanNotCombineHighlightColor);
                }
                else
                {
                    mpb.SetColor("_Color", customHighlightColor);
                }
            }
            else
            {
                // Clear drops every earlier property, including textures, which is why the two
                // texture assignments come after this branch.
                mpb.Clear();
            }
            mpb.SetTexture("_MainTex", outputTextures.outputShapeMaskRT);
            mpb.SetTexture("_BlurTex", outputTextures.outputBlurRT);
        }
        /// <summary>
        /// The adjacent highlight always uses its own fixed colour, whatever the custom-colour flag
        /// says.
        /// </summary>
        private void ConfigAdjacentPropertyBlock(MaterialPropertyBlock mpb, OutputTextures outputTextures)
        {
            mpb.SetColor("_Color", adjacentHighlightColor);
            mpb.SetTexture("_MainTex", outputTextures.outputShapeMaskRT);
            mpb.SetTexture("_BlurTex", outputTextures.outputBlurRT);
        }
        
        /// <summary>
        /// Re-applies colours to whichever highlights are visible without rebaking textures, so it
        /// picks up changes in custom colour, inventory state or combinability.
        /// </summary>
        public void RefreshHighlight()
        {
            if (_highlightObject.activeSelf && _highlightMPB != null)
            {
                ConfigPropertyBlock(_highlightMPB, _outputTextures, false);
                _highlightRenderer.SetPropertyBlock(_highlightMPB);
            }
            if (_highlightCellObject.activeSelf)
            {
                UpdateMaterialCell();
            }
            if (_highlightAdjacentObject.activeSelf && _highlightAdjacentMPB != null)
            {
                ConfigAdjacentPropertyBlock(_highlightAdjacentMPB, _outputAdjacentTextures);
                _highlightAdjacentRenderer.SetPropertyBlock(_highlightAdjacentMPB);
            }
        }

        /// <summary>
        /// Freezes the hover on the given item, or hides it for null. Highlight runs before the
        /// flag is set because it returns early while locked; calling this when already locked
        /// changes nothing visible.
        /// </summary>
        public void LockHighlight(NORDEVEX.UI.GridPlacedItem placedItem)
        {
            if (placedItem != null)
            {
                Highlight(placedItem);
            }
            else
            {
                if (_highlightObject)
                {
                    _highlightObject.SetActive(false);
                }
                if(_highlightAdjacentObject)
                {
                    _highlightAdjacentObject.SetActive(false);
                }
                _highlightPlacedItem = null;
            }
            _lockHighlight = true;
        }

        /// <summary>
        /// Sets the flag without touching any highlight, unlike the overload above and
        /// UnlockHighlight.
        /// </summary>
        public void LockHighlight(bool lockHighlight)
        {
            _lockHighlight = lockHighlight;
        }
        
        public bool IsHighlighting()
        {
            return _highlightObject.gameObject.activeSelf;
        }

        /// <summary>
        /// After unlocking, a visible highlight in Normal control state is re-evaluated at the
        /// mouse, so it jumps to whatever is now under the pointer.
        /// </summary>
        public void UnlockHighlight()
        {
            if(!_lockHighlight) return;
            _lockHighlight = false;
            if (IsHighlighting() && _cursorManager.GameControlState == ControlState.Normal)
            {
                UpdateHighlight(Input.mousePosition);
            }
            
        }

        /// <summary>
        /// Shows the main highlight for an item: a pinned item is skipped, an unchanged item only
        /// re-emits its tooltip, and otherwise the adjacency overlay and main texture are rebuilt.
        /// </summary>
        public void Highlight(NORDEVEX.UI.GridPlacedItem placedItem, Vector3? scale = null, bool isTempItem = false)
        {
            if(_lockHighlight) return;
            // The pin has its own highlight object, so hovering it does not stack a second one.
            if (_pinnedPlacedItem != null && _pinnedPlacedItem == placedItem)
                return;
            if (!_highlightObject)
            {
                InitHighlightObject();
            }
            // isTempItem forces a rebuild even when item, direction and origin all match, since
            // the temporary overload repositions the object afterwards.
            if (_highlightPlacedItem == placedItem && _highlightDirection == placedItem.Direction && _highlightPosition == placedItem.GridOrigin && !isTempItem )
            {
                placedItem.EmitOnShowTooltip();
                return;
            }
            _highlightPlacedItem = placedItem;
            // Shows the adjacency overlay only if some rule has an adjacent, non-negated mask, and
            // not while a combine is running.
            if (placedItem.ItemData.combinationData.rules
                    .FindIndex(x => x.mask.adjacent && !x.negate) != -1 && !_inventoryCombiner.IsCombining())
            {
                if(!_highlightAdjacentObject)
                    InitHighlightAdjacentObject();
                HighlightAdjacentRule(placedItem);
            }
            else
            {
                if (_highlightAdjacentObject.activeSelf)
                {
                    _highlightAdjacentObject.SetActive(false);
                }
            }
            // This is called after HighlightAdjacentRule and always turns the main highlight on.
            CreateHighlight(placedItem.Direction, placedItem.GridOrigin, placedItem.ItemData, Vector3.zero, scale ?? Vector3.one, false);

            // In Normal control state the method returns here without emitting the tooltip.
            if (_cursorManager.GameControlState == ControlState.Normal)
            {
                return;
            }
            _highlightPlacedItem.EmitOnShowTooltip();
        }

        /// <summary>
        /// Collects the cells that touch the item's footprint on four sides, then gathers each
        /// distinct item there that matches a MakeChanges or PreventChanges rule. It renders them
        /// together with the item at relative origins. If none match, the adjacent highlight is hidden.
        /// </summary>
        private void HighlightAdjacentRule(NORDEVEX.UI.GridPlacedItem placedItem)
        {
            _ = new BitGrid(placedItem.ItemData.width, placedItem.ItemData.height);
            var gridPositionListFast = placedItem.GetGridPositionListFast();
            var listAdjacentPos = new List<Vector2Int>();
            // Each occupied cell contributes its four neighbours that lie outside the footprint; a
            // neighbour touching two footprint cells is added twice, and the adjacentItem check
            // below skips the repeat.
            foreach (var gridPos in gridPositionListFast)
            {
                foreach (var dir in RGUtility.Directions4)
                {
                    var pos = gridPos + dir;
                    if (!gridPositionListFast.Contains(pos))
                    {
                        listAdjacentPos.Add(pos);
                    }
                }
            }
            var gridPositionDatas = new List<GridPlaceItemData>();
            var adjacentItem = new List<NORDEVEX.UI.GridPlacedItem>();
            // The hovered item goes first at relative origin zero; CreateHighlightAdjacent takes
            // its direction from entry 0.
            gridPositionDatas.Add(new GridPlaceItemData
            {
                dir = placedItem.Direction,
                itemData = placedItem.ItemData,
                gridOrigin = Vector2Int.zero
            });
            var origin = placedItem.GridOrigin;
            // Only MakeChanges and PreventChanges rules decide which neighbours join the overlay.
            var itemCombinationRules
                = placedItem.ItemData.combinationData.rules
                    .FindAll(rule => rule.effectType == 
                                     CombinationEffectType.MakeChanges 
                                     || rule.effectType ==
                                         CombinationEffectType.PreventChanges);
            if (listAdjacentPos.Count > 0)
            {
                foreach (var adjacents in listAdjacentPos)
                {
                    var firstItem = targetInventory.FirstItemAtPosition(adjacents);
                    if (!firstItem) 
                        continue;
                    // An item covering several neighbour cells is added once.
                    if (adjacentItem.Contains(firstItem))
                        continue;
                    var matchRule = false;
                    foreach (var rule in itemCombinationRules)
                    {
                        if (rule.Match(firstItem.InstancedItem))
                        {
                            matchRule = true;
                            break;
                        }
                    }
                    if(!matchRule) continue;
                    // Origins are stored relative to the hovered item: a neighbour at (4, 2)
                    // beside an item at (5, 2) is stored at (-1, 0).
                    gridPositionDatas.Add(new GridPlaceItemData
                    {
                        dir = firstItem.Direction,
                        itemData = firstItem.ItemData,
                        gridOrigin = firstItem.GridOrigin - origin
                    });
                    adjacentItem.Add(firstItem);
                }
                // Count above 1 means at least one neighbour matched; with only the hovered item
                // the overlay is hidden.
                if (gridPositionDatas.Count > 1)
                {
                    CreateHighlightAdjacent(placedItem.GridOrigin, gridPositionDatas, Vector3.zero);
                    return;
                }
                else
                {
                    _highlightAdjacentObject.SetActive(false);
                }
            }

        }
        
        /// <summary>
        /// Places and scales the main highlight and rebakes its texture. Scale multiplies the
        /// rotated grid size, so a 2 by 3 footprint at scale one becomes local scale (2, 1, 3).
        /// </summary>
        public void CreateHighlight(Dir dir, Vector2Int gridOrigin, InventoryItemData itemData, Vector3 position, Vector3 scale, bool isTempItem = false)
        {
            _highlightDirection = dir;
            _highlightPosition = gridOrigin;
            var size = itemData.GetGridSize(dir);
            _highlightObject.transform.localPosition = targetInventory.LocalPositionForCell(gridOrigin) + new Vector3(0f, highlightYPos, 0f);
            _highlightObject.transform.localScale = new Vector3(size.x * scale.x, 1, size.y * scale.z);
            if(isTempItem)
            {
                // For temporary items, world X and Z come from position while world Y is kept, so
                // the highlight floats at its usual height.
                var posWorld = _highlightObject.transform.position;
                _highlightObject.transform.position = new Vector3(position.x,posWorld.y,position.z);
            }
            // Each call rebakes, so the main mask always matches the item's current direction.
            CreateTexture(itemData, dir, _outputTextures);
            ConfigPropertyBlock(_highlightMPB, _outputTextures, false);
            _highlightRenderer.SetPropertyBlock(_highlightMPB);
            _highlightObject.SetActive(true);
        }
        /// <summary>
        /// Scale is the sum of every entry's rotated grid size: a 2 by 1 item plus a 1 by 1
        /// neighbour gives (3, 1, 2).
        /// </summary>
        public void CreateHighlightAdjacent(Vector2Int gridOrigin, List<GridPlaceItemData> itemData, Vector3 position)
        {
            _highlightDirection = itemData[0].dir;
            _highlightPosition = gridOrigin;
            var size = Vector2Int.zero;
            foreach (var item in itemData)
            {
                size += item.itemData.GetGridSize(item.dir);
            }
            // This position must be set before CreateTexture, because that overload subtracts the
            // negative-extent offset from it.
            _highlightAdjacentObject.transform.localPosition = targetInventory.LocalPositionForCell(gridOrigin) + new Vector3(0f, adjacentHighlightYPos, 0f);
            _highlightAdjacentObject.transform.localScale = new Vector3(size.x, 1, size.y );
            CreateTexture(gridOrigin, itemData, _outputAdjacentTextures);
            ConfigAdjacentPropertyBlock(_highlightAdjacentMPB, _outputAdjacentTextures);
            _highlightAdjacentRenderer.SetPropertyBlock(_highlightAdjacentMPB);
            _highlightAdjacentObject.SetActive(true);
        }

        /// <summary>
        /// Temporary-item path: it records the item, forces a rebuild through Highlight, then sets
        /// the world position; with a null item only the object is moved.
        /// </summary>
        public void Highlight(NORDEVEX.UI.GridPlacedItem placedItem, Vector3 position, Vector3 scale, bool isTempItem)
        {
            if(placedItem != null)
            {
                _highlightPlacedItem = placedItem;
                Highlight(placedItem, scale,true);
            }
            _highlightObject.transform.position = position;
        }
        
        /// <summary>
        /// Shows the empty-cell marker; it rebuilds the marker if it was destroyed and creates the
        /// command buffer if Start has not run yet.
        /// </summary>
        public void HighlightCell(Vector2Int gridPosition)
        {
            if(_lockHighlight) return;
            if (cmd == null)
            {
                cmd = new CommandBuffer();
            }
            
            
            if (!_highlightCellObject)
            {
                InitHighlightCellObject();
            }
            UpdateMaterialCell();
            _highlightCellObject.SetActive(true);
        }

        #region Pin Grid Item

        /// <summary>
        /// Replaces any existing pin with a new highlight object, textures and property block for
        /// this item.
        /// </summary>
        public void Pin(NORDEVEX.UI.GridPlacedItem placedItem)
        {
            if (_pinnedOutputTextures != null)
            {
                _pinnedOutputTextures.Release();
                _pinnedOutputTextures = null;
            }

            if (_pinnedHighlightObject != null)
            {
                Destroy(_pinnedHighlightObject);
                _pinnedHighlightObject = null;
            }
            
            _pinnedOutputTextures = new OutputTextures();
            _pinnedPlacedItem = placedItem;
            _pinnedHighlightObject = Instantiate(highlightPrefab, targetInventory.ItemContainerTransform);
            var size = placedItem.ItemData.GetGridSize(placedItem.Direction);
            _pinnedHighlightObject.transform.localPosition = targetInventory.LocalPositionForCell(placedItem.GridOrigin) + new Vector3(0f, highlightYPos, 0f);
            _pinnedHighlightObject.transform.localScale = new Vector3(size.x, 1, size.y);
            CreateTexture(placedItem.ItemData, placedItem.Direction,_pinnedOutputTextures);
            _pinnedPlacedItemMPB = new MaterialPropertyBlock();
            // The Color argument selects the colour-only ConfigPropertyBlock overload, so the pin
            // ignores the custom-colour and Picking rules.
            ConfigPropertyBlock(_pinnedPlacedItemMPB, _pinnedOutputTextures, itemCombinableHighlightColor);
            
            // Passing false turns flicker on, as the pin starts in the not-yet-combinable look.
            ConfigFlickerPropertyBlock(_pinnedPlacedItemMPB, false);
            
            _pinnedHighlightRenderer = _pinnedHighlightObject.GetComponent<MeshRenderer>();
            _pinnedHighlightRenderer.SetPropertyBlock(_pinnedPlacedItemMPB);
            
            _pinnedHighlightObject.SetActive(true);
            _pinnedHelper = new InstancedMaterialHelper(_pinnedHighlightRenderer);
        }

        /// <summary>
        /// Toggles a combine highlight: if the item already has one it is destroyed and removed;
        /// otherwise a new one is built with the combinable colour and no flicker settings.
        /// </summary>
        public void PinAnotherPlaceItemCombine(NORDEVEX.UI.GridPlacedItem placedItem)
        {
            if (IsContainAnotherPlaceItemCombines(placedItem, out int index))
            {
                ClearAnotherPlaceItemCombine(_anotherPlaceItemCombines[index]);
                _anotherPlaceItemCombines.RemoveAt(index);
                return;
            }
            OutputTextures outputTextures = new OutputTextures();
            GameObject highlightObject = Instantiate(highlightPrefab, targetInventory.ItemContainerTransform);
            var size = placedItem.ItemData.GetGridSize(placedItem.Direction);
            highlightObject.transform.localPosition = targetInventory.LocalPositionForCell(placedItem.GridOrigin) + new Vector3(0f, highlightYPos, 0f);
            highlightObject.transform.localScale = new Vector3(size.x, 1, size.y);
            CreateTexture(placedItem.ItemData, placedItem.Direction,outputTextures);
            MaterialPropertyBlock materialPropertyBlock = new MaterialPropertyBlock();
            ConfigPropertyBlock(materialPropertyBlock, outputTextures, itemCombinableHighlightColor);
            MeshRenderer meshRenderer = highlightObject.GetComponent<MeshRenderer>();
            meshRenderer.SetPropertyBlock(materialPropertyBlock);
            highlightObject.SetActive(true);
            AnotherPlaceItemCombine anotherHighlightPlace = new AnotherPlaceItemCombine
            {
                outputTextures = outputTextures,
                placedItem = placedItem,
                highlightObject = highlightObject,
                renderer = meshRenderer
            };
            _anotherPlaceItemCombines.Add(anotherHighlightPlace);

        }
        /// <summary>
        /// Tears down the pin and then every combine entry.
        /// </summary>
        public void UnPin()
        {
            if (_pinnedHighlightObject != null)
            {
                Destroy(_pinnedHighlightObject);
                _pinnedHighlightObject = null;
            }
            if (_pinnedOutputTextures != null)
            {
                _pinnedOutputTextures.Release();
                _pinnedOutputTextures = null;
            }

            if (_pinnedPlacedItemMPB != null)
            {
                _pinnedPlacedItemMPB.Clear();
                _pinnedPlacedItemMPB = null;
            }

            if (_pinnedHelper != null)
            {
                _pinnedHelper.Dispose();
                _pinnedHelper = null;
            }
            
            _pinnedPlacedItem = null;
            
            ClearAnotherPlaceItemCombine();
        }

        private void RenderTest(InventoryItemData itemData, Dir direction)
        {
            CreateTexture(itemData, direction,_outputTextures);
        }
        #endregion

        #region Render Texture

        /// <summary>
        /// Bakes one item footprint: cells are drawn into a padded temporary target, the interior
        /// is copied into the shape mask, and the blur is optionally built from the same padded
        /// image.
        /// </summary>
        public void CreateTexture(InventoryItemData itemData, Dir direction, OutputTextures targetOutputTextures)
        {
         
            var gridPosList = itemData.GetGridPositionList(Vector2Int.zero, direction);
            var size = itemData.GetGridSize(direction);
            var padding = 1;
            // One empty cell of padding on each side: a 2 by 3 footprint becomes 4 by 5 cells,
            // which at 128 pixels per cell is a 512 by 640 target.
            var newSize = size + new Vector2Int(padding * 2, padding * 2);
            var outputImageSize = new Vector2Int(newSize.x * cellSize, newSize.y * cellSize);
            // Shifts cells so the padded grid is centred on the origin: 4 by 5 gives (-1.5, 0,
            // -2), so cell (0, 0) lands at (-0.5, 0, -1).
            var offsetSize = new Vector3((newSize.x - 1) * 0.5f, 0 , (newSize.y - 1) * 0.5f) * -1f;
            RenderTexture outputRT = RenderTexture.GetTemporary(outputImageSize.x, outputImageSize.y, 0, RenderTextureFormat.ARGB32);
            
            cmd.Clear();
            cmd.SetRenderTarget(outputRT);
            cmd.ClearRenderTarget(true,true,Color.clear);
        
            // Ortho half-extents equal half the padded size in cells, so one world unit spans one
            // cell, cellSize pixels.
            float horizontalSize = newSize.x * 0.5f;
            float verticalSize = newSize.y * 0.5f;
            //ViewMatrix TRS
            Matrix4x4 viewTRSMatrix =
                    Matrix4x4.TRS(viewTranslation + lookVector, Quaternion.identity * Quaternion.Euler(eulerRotation), Vector3.one);
             var orthoMatrix = Matrix4x4.Ortho(-horizontalSize,horizontalSize,-verticalSize,verticalSize,clipNear,clipFar );
             //ViewWorld2CameraWorldMatrix
            Matrix4x4 viewMatrix = Matrix4x4.TRS(Vector3.zero,Quaternion.identity, new Vector3(1,1,-1)) * viewTRSMatrix.inverse;
            cmd.SetViewProjectionMatrices(viewMatrix,orthoMatrix);      
             
            // This writes to the shared material asset, not to a per-draw block.
            renderMaterial.SetColor("_Color", Color.white);
            MaterialPropertyBlock matPropertyBlock = new MaterialPropertyBlock();
            foreach (var gridPos in gridPosList)
            {
                var objectMatrix = Matrix4x4.TRS(new Vector3(padding + gridPos.x, 0f, padding + gridPos.y) + offsetSize + objectTranslation, Quaternion.identity, Vector3.one * objectScale);
                // Each draw's block receives the link vector that GridSlotView3D.GetLinkFlagVector
                // computes from this cell and the whole footprint.
                Vector4 linkFlag = GridSlotView3D.GetLinkFlagVector(gridPosList, gridPos);
                matPropertyBlock.SetVector(GridSlotView3D.LinkFlagID, linkFlag);
                cmd.DrawMesh(renderMesh,objectMatrix, renderMaterial,0,0, matPropertyBlock);
            }
            Vector2Int outputShapeMaskRTSize = size * cellSize;
            if (enableShapeMaskRendering)
            {
                if (targetOutputTextures.outputShapeMaskRT != null)
                {
                    targetOutputTextures.outputShapeMaskRT.Release();
                    targetOutputTextures.outputShapeMaskRT = null;
                }
                targetOutputTextures.outputShapeMaskRT = new RenderTexture(outputShapeMaskRTSize.x, outputShapeMaskRTSize.y, 0, RenderTextureFormat.ARGB32);
                // The source starts one cell in from each edge, so the padding ring is left out of
                // the mask.
                cmd.CopyTexture(outputRT, 0, 0, cellSize, cellSize,
                    outputShapeMaskRTSize.x, outputShapeMaskRTSize.y, targetOutputTextures.outputShapeMaskRT, 0, 0, 0, 0);
                if (blitShapeMaskToRenderTexture)
                {
                    cmd.Blit(targetOutputTextures.outputShapeMaskRT, renderTexture);
                }
            }
        
            // The draws and copy run right away, so outputRT holds the shape when the blur reads
            // it below.
            Graphics.ExecuteCommandBuffer(cmd);
            cmd.Clear();
        
            if (enableBlurRendering)
            {
                RenderBlurTexture(outputRT, outputShapeMaskRTSize, targetOutputTextures);
            }
            // The target comes from GetTemporary and is handed back with ReleaseTemporary.
            RenderTexture.ReleaseTemporary(outputRT);
        }

        /// <summary>
        /// Bakes several footprints into one texture for the adjacent overlay; the frame width and
        /// height are the sums of each entry's rotated size, and negative relative cells are
        /// shifted into range.
        /// </summary>
        public void CreateTexture(Vector2Int gridOrigin, List<GridPlaceItemData> itemData, 
            OutputTextures targetOutputTextures )
        {
            var size2 = Vector2Int.zero;
            var allGridPos = new List<Vector2Int>();
            var padding = 1;
            var tempSize2 = Vector2Int.zero;
            foreach (var item in itemData)
            {
                allGridPos.AddRange(item.itemData.GetGridPositionList(item.gridOrigin, item.dir));
                tempSize2 += item.itemData.GetGridSize(item.dir);
                size2 = tempSize2;
            }
            // Starting at zero keeps the minimums at or below zero; only cells left of or below
            // the hovered item move them.
            var minX = 0;
            var minZ = 0;
            foreach (var item in allGridPos)
            {
                if (minX > item.x)
                {
                    minX = item.x;
                }

                if (minZ > item.y)
                {
                    minZ = item.y;
                }
            }
            
            size2 += new Vector2Int(padding * 2, padding * 2);
            var outputImageSize = new Vector2Int(size2.x * cellSize, size2.y * cellSize);
            var offsetSize = new Vector3((size2.x - 1) * 0.5f, 0 , (size2.y - 1) * 0.5f) * -1f;
            // Example: a 2 by 1 item plus a 1 by 1 neighbour at (-1, 0) sums to 3 by 2, pads to 5
            // by 4 and gives offset (-2, 0, -1.5); adding |minX| = 1 makes it (-1, 0, -1.5).
            offsetSize += new Vector3(Mathf.Abs(minX),0,Mathf.Abs(minZ));
            // Moves the overlay object by the same amount the cells moved right or up, keeping the
            // image aligned with the grid. This relies on CreateHighlightAdjacent having just set
            // the position.
            _highlightAdjacentObject.transform.localPosition -= new Vector3(Mathf.Abs(minX),0,Mathf.Abs(minZ));
            RenderTexture outputRT = RenderTexture.GetTemporary(outputImageSize.x, outputImageSize.y, 0, RenderTextureFormat.ARGB32);
            
            cmd.Clear();
            cmd.SetRenderTarget(outputRT);
            cmd.ClearRenderTarget(true,true,Color.clear);
        
            float horizontalSize = size2.x * 0.5f;
            float verticalSize = size2.y * 0.5f;
            //ViewMatrix TRS
            Matrix4x4 viewTRSMatrix =
                Matrix4x4.TRS(viewTranslation + lookVector, Quaternion.identity * Quaternion.Euler(eulerRotation), Vector3.one);
            var orthoMatrix = Matrix4x4.Ortho(-horizontalSize,horizontalSize,-verticalSize,verticalSize,clipNear,clipFar );
            //ViewWorld2CameraWorldMatrix
            Matrix4x4 viewMatrix = Matrix4x4.TRS(Vector3.zero,Quaternion.identity, new Vector3(1,1,-1)) * viewTRSMatrix.inverse;
            cmd.SetViewProjectionMatrices(viewMatrix,orthoMatrix);      
             
            renderMaterial.SetColor("_Color", Color.white);
            MaterialPropertyBlock matPropertyBlock = new MaterialPropertyBlock();
            foreach (var gridPos in allGridPos)
            {
                var objectMatrix = Matrix4x4.TRS(new Vector3(padding + gridPos.x, 0f, padding + gridPos.y) + offsetSize + objectTranslation, Quaternion.identity, Vector3.one * objectScale);
                Vector4 linkFlag = GridSlotView3D.GetLinkFlagVector(allGridPos, gridPos);
                matPropertyBlock.SetVector(GridSlotView3D.LinkFlagID, linkFlag);
                cmd.DrawMesh(renderMesh,objectMatrix, renderMaterial,0,0, matPropertyBlock);
            }
            // The mask uses the unpadded summed size, matching the interior copied from one cell
            // in.
            Vector2Int outputShapeMaskRTSize = tempSize2 * cellSize;
            if (enableShapeMaskRendering)
            {
                if (targetOutputTextures.outputShapeMaskRT != null)
                {
                    targetOutputTextures.outputShapeMaskRT.Release();
                    targetOutputTextures.outputShapeMaskRT = null;
                }
                targetOutputTextures.outputShapeMaskRT = new RenderTexture(outputShapeMaskRTSize.x, outputShapeMaskRTSize.y, 0, RenderTextureFormat.ARGB32);
                cmd.CopyTexture(outputRT, 0, 0, cellSize, cellSize,
                    outputShapeMaskRTSize.x, outputShapeMaskRTSize.y, targetOutputTextures.outputShapeMaskRT, 0, 0, 0, 0);
                if (blitShapeMaskToRenderTexture)
                {
                    cmd.Blit(targetOutputTextures.outputShapeMaskRT, renderTexture);
                }
            }
        
            Graphics.ExecuteCommandBuffer(cmd);
            cmd.Clear();
        
            if (enableBlurRendering)
            {
                RenderBlurTexture(outputRT, outputShapeMaskRTSize, targetOutputTextures);
            }
            RenderTexture.ReleaseTemporary(outputRT);
        }

        /// <summary>
        /// Blurs the padded bake with a pooled command buffer: invert into one temporary, ping-pong
        /// blur passes between two temporaries, then copy the interior into outputBlurRT.
        /// </summary>
        private void RenderBlurTexture(RenderTexture customRenderTexture, Vector2Int actualTextureSize, OutputTextures targetOutputTextures)
        {
            var tempCmd = CommandBufferPool.Get("Bliz");
            var tmpBlurRT1 = Shader.PropertyToID("tmpBlurRT1");
            var tmpBlurRT2 = Shader.PropertyToID("tmpBlurRT2");
            tempCmd.GetTemporaryRT(tmpBlurRT1,customRenderTexture.width ,customRenderTexture.height,0,FilterMode.Bilinear,RenderTextureFormat.ARGB32);
            tempCmd.GetTemporaryRT(tmpBlurRT2,customRenderTexture.width ,customRenderTexture.height,0,FilterMode.Bilinear,RenderTextureFormat.ARGB32);
            RenderTargetIdentifier renderTarget1 = new RenderTargetIdentifier(tmpBlurRT1);
            RenderTargetIdentifier renderTarget2 = new RenderTargetIdentifier(tmpBlurRT2);
            tempCmd.Blit(customRenderTexture, renderTarget1,invertMaterial);

            // i runs from 1 while below pass + 1, so pass = 1 gives a single blit with _offset
            // 0.75 at the default blurStep.
            for (int i = 1; i < pass+1f; i++)
            {
                tempCmd.SetGlobalFloat("_offset",0.5f + i * blurStep);
                tempCmd.Blit(renderTarget1, renderTarget2,blurMaterial);

                // After each swap renderTarget1 holds the latest result, which is the source for
                // the next pass and for the final copy.
                var temp1 = renderTarget1;
                renderTarget1 = renderTarget2;
                renderTarget2 = temp1;
            }
            if (targetOutputTextures.outputBlurRT != null)
            {
                targetOutputTextures.outputBlurRT.Release();
                targetOutputTextures.outputBlurRT = null;
            }
            targetOutputTextures.outputBlurRT = new RenderTexture(actualTextureSize.x, actualTextureSize.y, 0, RenderTextureFormat.ARGB32);
            // Same one-cell inset as the mask copy, so mask and blur line up pixel for pixel.
            tempCmd.CopyTexture(renderTarget1, 0, 0, cellSize, cellSize,
                actualTextureSize.x, actualTextureSize.y, targetOutputTextures.outputBlurRT, 0, 0, 0, 0);

            if (blitBlurToRenderTexture)
            {
                tempCmd.Blit(targetOutputTextures.outputBlurRT, renderTexture);
            }
            
            Graphics.ExecuteCommandBuffer(tempCmd);
            tempCmd.Clear();

            CommandBufferPool.Release(tempCmd);
        }

        #endregion

        #region Event Highlight

        /// <summary>
        /// Raised by the movement service at drag start; it hands the hovered item to the drag
        /// manager and clears the hover.
        /// </summary>
        private void OnStartDrag()
        {
            if (_highlightPlacedItem == null)
            {
                return;
            }
            _inventoryMovement.IsMouseStartDrag = false;
            InventoryDragDropManager.Instance.StartedDragging(_highlightPlacedItem.InventoryGrid,_highlightPlacedItem,null);
            // The locking tooltip hide must run before Unhighlight, which nulls the item
            // HideToolTip needs.
            HideToolTip(true);
            Unhighlight();
            
        }
        
        /// <summary>
        /// Raised by the movement service; it forwards a click on the hovered item to the action
        /// manager, and does nothing when nothing is hovered.
        /// </summary>
        private void CheckEventCombine()
        {
            if (_highlightPlacedItem == null)
            {
                return;
            }
            _inventoryActionManager.HandlePlacedItemClick(_highlightPlacedItem);
        }

        /// <summary>
        /// Restores the hover for the current region: the inventory re-runs the last cell, and the
        /// contextual region re-enables the temporary grid only when a temporary weapon exists.
        /// </summary>
        public virtual void OnHighlightCell()
        {
            if (_inventoryMovement.CurrentRegion == Region.Inventory)
            {
                UpdateHighlightCell(_highlightCellPosition);
            }
            else if (_inventoryMovement.CurrentRegion == Region.Contextual)
            {
                if (_inventoryTemporary.HaveTemporaryWeapon)
                {
                    _inventoryTemporary.EnableGridCell();
                    _inventoryTemporary.LockHighlight = true;
                    _inventoryTemporary.EmitEnableHighlight();
                }
            }
        }

        public void ActiveHideTooltip(NORDEVEX.UI.GridPlacedItem placedItem)
        {
            placedItem.EmitOnHideTooltip();
            UpdateHighlightCell(_highlightCellPosition);
        }

        /// <summary>
        /// Opens or closes the context menu on the tooltip of the hovered item, or of the temporary
        /// item while its tooltip is showing. Opening locks highlight and tooltip; closing unlocks
        /// both and hands control back to the temporary grid when needed.
        /// </summary>
        public void ActiveContextMenu(bool isActive)
        {
            if (_highlightPlacedItem == null && !_inventoryTemporary.IsShowingTooltip) return;
            var highlightTemp = _highlightPlacedItem;
            NORDEVEX.UI.IInventoryTooltipManager tooltipManager =
                CoreLifetimeScope.SharedContainer.Resolve<NORDEVEX.UI.IInventoryTooltipManager>();
            // The tooltip lock is released first, so the steps below start unlocked.
            tooltipManager.LockTooltip(highlightTemp, false);
            // The temporary item's data wins while its tooltip is showing, even if a grid item is
            // also hovered.
            var tooltip = tooltipManager.ResolveTooltip(_inventoryTemporary.IsShowingTooltip
                ? _inventoryTemporary.ItemData
                : _highlightPlacedItem.ItemData);
            if (tooltip == null) return;
            if (isActive)
            {
                if (highlightTemp != null)
                {
                    highlightTemp.ShowTooltip(true);
                }
                tooltip.EnabledContextMenu();
                // LockHighlight comes after the tooltip is shown and keeps the hover pinned to
                // this item while the menu is open.
                LockHighlight(highlightTemp);
                tooltipManager.LockTooltip(highlightTemp, isActive);
                CoreLifetimeScope.SharedContainer.Resolve<ICursorSetterManager>().SetCursorDefault();
            }
            else
            {
                // Closing order: unlock the tooltip, close the menu, then unlock the highlight,
                // which may move it to the item under the mouse.
                tooltipManager.LockTooltip(highlightTemp, isActive);
                tooltip.DisableContextMenu();
                UnlockHighlight();
                if (_inventoryTemporary.IsShowingTooltip)
                {
                    _inventoryTemporary.IsShowingTooltip = false;
                    if (_cursorManager.GameControlState == ControlState.Normal)
                    {
                        _inventoryTemporary.EmitEnableHighlight();
                        _inventoryTemporary.LockHighlight = true;
                    }
                    else
                    {
                        _tooltip.Hide(true);
                        _inventoryTemporary.LockHighlight = false;
                        _inventoryTemporary.EmitDisableHighlight();
                    }
                    // Control goes back to the contextual region and its selected item, whatever
                    // the control state.
                    _inventoryMovement.CurrentRegion = Region.Contextual;
                    _inventoryTemporaryMovement.HighlightItemSelected();
                }
            }
        }

        /// <summary>
        /// Hides the hovered item's tooltip, and with isLock also locks the tooltip manager on that
        /// item so it stays hidden during a drag.
        /// </summary>
        protected void HideToolTip(bool isLock)
        {
            if (_highlightPlacedItem == null)
            {
                return;
            }
            NORDEVEX.UI.IInventoryTooltipManager tooltipManager = CoreLifetimeScope.SharedContainer.Resolve<NORDEVEX.UI.IInventoryTooltipManager>();
            
            _highlightPlacedItem.EmitOnHideTooltip();
            _highlightPlacedItem.ShowTooltip(false);
            if (isLock)
            {
                tooltipManager.LockTooltip(_highlightPlacedItem, isLock);
            }
        }
        #endregion
        public void UnHighlightObject()
        {
            Unhighlight();
            UnhighlightCell();
        }
        /// <summary>
        /// Destroys every combine entry's object and textures, then empties the list.
        /// </summary>
        public void ClearAnotherPlaceItemCombine()
        {
            if(_anotherPlaceItemCombines.Count > 0)
            {
                foreach (var item in _anotherPlaceItemCombines)
                {
                    ClearAnotherPlaceItemCombine(item);
                }
                _anotherPlaceItemCombines.Clear();
            }
        }
        /// <summary>
        /// Releases the textures and destroys the object held in one entry.
        /// </summary>
        private void ClearAnotherPlaceItemCombine(AnotherPlaceItemCombine anotherPlace)
        {
            if (anotherPlace.outputTextures != null)
            {
                anotherPlace.outputTextures.Release();
                anotherPlace.outputTextures = null;
            }
            if (anotherPlace.highlightObject != null)
            {
                Destroy(anotherPlace.highlightObject);
                anotherPlace.highlightObject = null;
            }
            anotherPlace.placedItem = null;
        }
        /// <summary>
        /// Releases GPU memory held by the hover, pinned and adjacent textures and by every combine
        /// entry.
        /// </summary>
        private void OnDestroy()
        {
            if (_outputTextures != null)
            {
                _outputTextures.Release();
            }

            if (_pinnedOutputTextures != null)
            {
                _pinnedOutputTextures.Release();
            }
            if (_outputAdjacentTextures != null)
            {
                _outputAdjacentTextures.Release();
            }
            ClearAnotherPlaceItemCombine();
        }

        /// <summary>
        /// Combiner callback: true switches the pin and combine highlights to the can-combine
        /// colour, false to the combinable colour; a fresh block is built each time with the
        /// matching flicker setting.
        /// </summary>
        private void UpdateColorHighlightCombine(bool canCombine)
        {
            var colorSelect = itemCombinableHighlightColor;
            if (canCombine)
            {
                colorSelect = itemCanCombineHighlightColor;
            }
            // The stored pin block is checked only as a sign that a pin exists; the new block
            // replaces it on the renderer.
            if(_pinnedPlacedItemMPB != null)
            {
                MaterialPropertyBlock materialPropertyBlock = new MaterialPropertyBlock();
                ConfigPropertyBlock(materialPropertyBlock, _pinnedOutputTextures, colorSelect);
                ConfigFlickerPropertyBlock(materialPropertyBlock, canCombine);
                if (_pinnedHighlightRenderer != null)
                {
                    _pinnedHighlightRenderer.SetPropertyBlock(materialPropertyBlock);
                }
            }
            if (_anotherPlaceItemCombines.Count > 0)
            {
                foreach (var item in _anotherPlaceItemCombines)
                {
                    MaterialPropertyBlock materialPropertyBlock = new MaterialPropertyBlock();
                    ConfigPropertyBlock(materialPropertyBlock, item.outputTextures, colorSelect);
                    ConfigFlickerPropertyBlock(materialPropertyBlock, canCombine);
                    if(item.renderer != null)
                    {
                        item.renderer.SetPropertyBlock(materialPropertyBlock);
                    }
                }
            }
        }
        
        /// <summary>
        /// Looks up a combine entry by item reference; index is -1 when absent.
        /// </summary>
        private bool IsContainAnotherPlaceItemCombines(NORDEVEX.UI.GridPlacedItem placedItem, out int index)
        {
            if(_anotherPlaceItemCombines.Count > 0)
            {
                var indexTemp = _anotherPlaceItemCombines.FindIndex(x => x.placedItem == placedItem);
                if(indexTemp != -1)
                {
                    index = indexTemp;
                    return true;
                }
            }
            index = -1;
            return false;
        }
        
        /// <summary>
        /// Explicit colour variant, used by the pin and combine paths and unaffected by the
        /// custom-colour flag.
        /// </summary>
        private void ConfigPropertyBlock(MaterialPropertyBlock mpb, OutputTextures outputTextures, Color color)
        {
            mpb.SetColor("_Color", color);
            mpb.SetTexture("_MainTex", outputTextures.outputShapeMaskRT);
            mpb.SetTexture("_BlurTex", outputTextures.outputBlurRT);
        }
        
        private void ConfigFlickerPropertyBlock(MaterialPropertyBlock mpb, bool canCombine)
        {
            // Flicker is forced on when canCombine is false; when true it follows
            // enableFlickerCanCombine, so the default true keeps it on and false switches it off.
            mpb.SetFloat("_EnableFlicker", (canCombine) ? (enableFlickerCanCombine) ? 1 : 0 : 1);
            mpb.SetFloat("_FlickerSpeed",flickerSpeed);
            mpb.SetVector("_FlickerRange", flickerRange);
            mpb.SetVector("_FlickerAlphaRange", flickerAlphaRange);
        }

        /// <summary>
        /// Blends the pin's instanced material colour by t, from can-combine toward completed, or
        /// from completed toward transparent when revert is set: t = 0.5 gives the midpoint. It
        /// also raises _IsCombine to 1 on first use.
        /// </summary>
        public void UpdateColorPinnedPlacedItem(float t, bool revert = false)
        {
            if (_pinnedHelper != null)
            {
                if (_pinnedHelper.InstancedMaterial.GetFloat("_IsCombine") == 0)
                {
                    _pinnedHelper.InstancedMaterial.SetFloat("_IsCombine", 1);
                }

                Color color;
                if (revert)
                {
                    color = Color.Lerp(itemCombinationCompletedHighlightColor, new Color(0,0,0,0), t);
                }
                else
                {
                    color = Color.Lerp(itemCanCombineHighlightColor, itemCombinationCompletedHighlightColor, t);
                }

                _pinnedHelper.InstancedMaterial.SetColor("_ColorCombine",color);
            }
        }
    }
}
