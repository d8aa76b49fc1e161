/*
 * Draws one inventory grid cell by writing shader properties into a single MaterialPropertyBlock,
 * and reports hover over the cell as events that carry its grid coordinates. Setup stores the slot
 * and cell size, places the view at the slot's coordinates multiplied by cellSize, then calls
 * GetData to create the block, find the background renderer and resolve services. SetState,
 * ConnectGrid, the highlight tweens and the colour tween all write into that same block, so
 * GetData must run first. Because each call changes only some properties and then reapplies the
 * whole block, values such as _LinkFlag set by one call persist through later calls until
 * overwritten.
 */
using System;
using System.Collections.Generic;
using NORDEVEX.UI;
using DG.Tweening;
using UnityEngine;
using VContainer;

namespace NORDEVEX
{
    public class GridSlotView3D : MonoBehaviour, IGridSlotView
    {
        protected static readonly int ColorID = Shader.PropertyToID("_Color");
        protected static readonly int ColorInnerID = Shader.PropertyToID("_InnerColor");
        protected static readonly int BackgroundTexID = Shader.PropertyToID("_BackgroundTex");
        public static readonly int LinkFlagID = Shader.PropertyToID("_LinkFlag");
        public static readonly int EnableInnerShapeID = Shader.PropertyToID("_EnableInnerShape");

        [Header("Styles")]
        [SerializeField]
        protected Color colorFree;
        [SerializeField]
        protected Color colorLocked;
        [SerializeField]
        protected Color colorUsed;
        [SerializeField]
        protected Color colorInner;
        [SerializeField]
        protected Texture2D textureBackgroundNormal;
        [SerializeField]
        protected Texture2D textureBackgroundLocked;
        /// <summary>
        /// Colour used for the TemporaryHighlight state.
        /// </summary>
        [SerializeField]
        protected Color colorTemporaryHighlight;

        [Header("Transform")]
        [SerializeField]
        protected Transform backgroundTransform;

        /// <summary>
        /// Shared by every setter; properties that a call does not write keep their last value when
        /// the block is reapplied.
        /// </summary>
        protected MaterialPropertyBlock _mpb;
        protected MeshRenderer _meshRenderer;
        protected GridSlot _gridSlot;

        protected float _cellSize;
        private InventoryDragDropManager _inventoryDragDropManager;
        private IInventoryManager _inventoryManager;
        protected ICursorManager _cursorManager;
        private IInventoryTemporary _inventoryTemporary;
        private IInventoryMovement _inventoryMovement;

        /// <summary>
        /// When true, hovering also reports _inventoryIndex to the temporary inventory as the
        /// current temporary position.
        /// </summary>
        private bool _isTempItem;
        private int _inventoryIndex;
        private Tween _tween;
        /// <summary>
        /// Alpha that Highlight tweens _Color toward; durationTween is the length in seconds of
        /// both Highlight and Unhighlight.
        /// </summary>
        [SerializeField] private float targetHighlightValue;
        [SerializeField] private float durationTween;

        public bool IsTempItem { get => _isTempItem; set => _isTempItem = value; }
        public int InventoryIndex { get => _inventoryIndex; set => _inventoryIndex = value; }

        /// <summary>
        /// Raised on hover with this slot's grid coordinates; eventUnHighlightCell is raised on
        /// mouse exit.
        /// </summary>
        public event Action<Vector2Int> eventUpdateHighlightCell;
        public event Action eventUnHighlightCell;

        /// <summary>
        /// Only stores the colours; they appear on the next SetState(Used) or colour tween.
        /// </summary>
        public void SetUsedColors(Color color, Color innerColor)
        {
            colorUsed = color;
            colorInner = innerColor;
        }

        public void SetTierColor(TierScheme.TierColor tierColor)
        {
            colorUsed = tierColor.colorPrimary;
            colorInner = tierColor.colorBackground;
        }

        /// <summary>
        /// Tweens from 0 to 1, blending from the stored used colours to the new ones and applying
        /// Used-style properties at each step, e.g. 0.5 gives the midpoint colour; the new colours
        /// are stored only on completion, so a tween killed midway leaves the old ones stored.
        /// </summary>
        public Tween SetCustomColorColor(Color _color, Color _colorInner, float duration, Ease ease)
        {
            return DOTween.To(()=> 0f, value =>
            {
                var lerpColor = Color.Lerp(colorUsed, _color, value);
                var lerpInnerColor = Color.Lerp(colorInner, _colorInner, value);
                _mpb.SetColor(ColorID, lerpColor);
                _mpb.SetColor(ColorInnerID, lerpInnerColor);
                _mpb.SetTexture(BackgroundTexID, textureBackgroundNormal);
                _mpb.SetFloat(EnableInnerShapeID, 1f);
                _meshRenderer.SetPropertyBlock(_mpb);
            }, 1f, duration).SetEase(ease).OnComplete(() =>
            {
                colorUsed = _color;
                colorInner = _colorInner;
            });
        }

        public void Dispose()
        {
            Destroy(this.gameObject);
        }

        public virtual void Setup(GridSlot gridSlot, float cellSize)
        {
            this._gridSlot = gridSlot;
            this._cellSize = cellSize;

            // The background is offset by half a cell so it fills the cell; slot (2, 3) with
            // cellSize 0.5 places the view at (1, 0, 1.5) and the background at (0.25, 0, 0.25).
            this.backgroundTransform.localPosition = new Vector3(cellSize / 2f, 0f, cellSize / 2f);
            this.transform.localPosition = new Vector3(cellSize * gridSlot.X, 0f, cellSize * gridSlot.Y);

            GetData();
        }

        public void GetData()
        {
            _mpb = new MaterialPropertyBlock();
            _meshRenderer = backgroundTransform.GetComponent<MeshRenderer>();
            // The cast to the concrete type throws InvalidCastException if the registered handler
            // is of another type.
            _inventoryDragDropManager = (InventoryDragDropManager)CoreLifetimeScope.SharedContainer.Resolve<IInventoryDragDropHandler>();
            _inventoryManager = CoreLifetimeScope.SharedContainer.Resolve<IInventoryManager>();
            _cursorManager = CoreLifetimeScope.SharedContainer.Resolve<ICursorManager>();
            _inventoryTemporary = CoreLifetimeScope.SharedContainer.Resolve<IInventoryTemporary>();
            _inventoryMovement = CoreLifetimeScope.SharedContainer.Resolve<IInventoryMovement>();
        }

        /// <summary>
        /// Recomputes the same positions as Setup from the stored slot and cell size.
        /// </summary>
        public void RefreshTransform()
        {
            this.backgroundTransform.localPosition = new Vector3(_cellSize / 2f, 0f, _cellSize / 2f);
            this.transform.localPosition = new Vector3(_cellSize * _gridSlot.X, 0f, _cellSize * _gridSlot.Y);
        }

        public virtual void SetState(SlotState state)
        {
            switch (state)
            {
                case SlotState.Free:
                    _mpb.SetColor(ColorID, this.colorFree);
                    _mpb.SetTexture(BackgroundTexID, textureBackgroundNormal);
                    _mpb.SetFloat(EnableInnerShapeID, 0f);
                    _meshRenderer.SetPropertyBlock(_mpb);
                    break;
                case SlotState.Locked:
                    _mpb.SetColor(ColorID, this.colorLocked);
                    _mpb.SetTexture(BackgroundTexID, textureBackgroundLocked);
                    _mpb.SetFloat(EnableInnerShapeID, 0f);
                    _meshRenderer.SetPropertyBlock(_mpb);
                    break;
                case SlotState.Used:
                    _mpb.SetColor(ColorID, this.colorUsed);
                    // Only Used sets the inner colour and turns the inner shape on; the other
                    // states turn it off.
                    _mpb.SetColor(ColorInnerID, this.colorInner);
                    _mpb.SetTexture(BackgroundTexID, textureBackgroundNormal);
                    _mpb.SetFloat(EnableInnerShapeID, 1f);
                    _meshRenderer.SetPropertyBlock(_mpb);
                    break;
                case SlotState.TemporaryHighlight:
                    _mpb.SetColor(ColorID, this.colorTemporaryHighlight);
                    _mpb.SetTexture(BackgroundTexID, textureBackgroundNormal);
                    _mpb.SetFloat(EnableInnerShapeID, 0f);
                    if (_meshRenderer)
                    {
                        _meshRenderer.SetPropertyBlock(_mpb);
                    }
                    break;
                // Any other state leaves the block and the renderer unchanged.
                default:
                    break;
            }
        }

        public void Highlight()
        {
            // A running tween is killed first, so Highlight and Unhighlight never drive alpha at
            // the same time.
            if (_tween != null)
            {
                _tween.Kill();
                _tween = null;
            }
            _tween = SetHighlight(targetHighlightValue, durationTween);
            _tween.Play();
        }

        public void Unhighlight()
        {
            if (_tween != null)
            {
                _tween.Kill();
                _tween = null;
            }
            _tween = SetHighlight(0, durationTween);
            _tween.Play();
        }

        private Tween SetHighlight(float targetValue, float duration)
        {
            // The start is the alpha at call time, so reversing midway continues from there, e.g.
            // alpha 0.3 tweens from 0.3 to 0 on Unhighlight.
            var startValue = _mpb.GetColor(ColorID).a;
            return DOTween.To(() => startValue, value =>
            {
                // Rereads the colour at each step so only alpha changes and any RGB set meanwhile
                // by SetState is kept.
                var color = _mpb.GetColor(ColorID);
                color.a = value;
                _mpb.SetColor(ColorID, color);
                if (_meshRenderer != null)
                {
                    _meshRenderer.SetPropertyBlock(_mpb);
                }
            }, targetValue, duration);
        }

        public Vector3[] WorldCorners { get; }

        public void OnClearPlacedItem()
        {
            // Clears all four link flags and hides the inner shape.
            _mpb.SetVector(LinkFlagID, Vector4.zero);
            _mpb.SetFloat(EnableInnerShapeID, 0f);
            _meshRenderer.SetPropertyBlock(_mpb);
        }
        
        /// <summary>
        /// Neighbour offsets in the order down, right, up, left; index i matches Mask_DRUL[i],
        /// which sets the x, y, z or w component respectively.
        /// </summary>
        public static Vector2Int[] Directions4_DRUL = new Vector2Int[4]
        {
            new Vector2Int(0, -1),
            new Vector2Int(1, 0),
            new Vector2Int(0, 1),
            new Vector2Int(-1, 0),
        };

        public static Vector4[] Mask_DRUL = new Vector4[4]
        {
            new Vector4(1, 0, 0, 0),
            new Vector4(0, 1, 0, 0),
            new Vector4(0, 0, 1, 0),
            new Vector4(0, 0, 0, 1),
        };
        
        /// <summary>
        /// Example: slot (2, 2) with (2, 1) and (3, 2) in the list sets the down and right flags,
        /// giving (1, 1, 0, 0); each direction scans the list with Contains.
        /// </summary>
        public virtual void ConnectGrid(List<Vector2Int> gridPositionList)
        {
            var gridPosition = new Vector2Int(_gridSlot.X, _gridSlot.Y);
            var linkVector = new Vector4();
            for (int i = 0; i < 4; i++)
            {
                var offsetGridPosition = gridPosition + Directions4_DRUL[i];
                if (gridPositionList.Contains(offsetGridPosition))
                {
                    linkVector += Mask_DRUL[i];
                }
            }

            _mpb.SetVector(LinkFlagID, linkVector);
            _mpb.SetFloat(EnableInnerShapeID, 1f);
            _meshRenderer.SetPropertyBlock(_mpb);
        }

        /// <summary>
        /// Same calculation as ConnectGrid, for any position and without touching a renderer.
        /// </summary>
        public static Vector4 GetLinkFlagVector(List<Vector2Int> gridPositionList, Vector2Int gridPosition)
        {
            var linkVector = new Vector4();
            for (int i = 0; i < 4; i++)
            {
                var offsetGridPosition = gridPosition + Directions4_DRUL[i];
                if (gridPositionList.Contains(offsetGridPosition))
                {
                    linkVector += Mask_DRUL[i];
                }
            }

            return linkVector;
        }

        public void CountAdjacentGrid(List<Vector2Int> gridPositionList)
        {
        }

        public global::InventoryHighlight GetHighlightFrame()
        {
            return null;
        }

        protected virtual void OnMouseEnter()
        {
            // Hover is ignored outside gameplay control or in the Location region; enter and over
            // also return during Crafting or a drag, which exit does not check.
            if(_cursorManager.GameControlState != ControlState.gameplay || _inventoryMovement.CurrentRegion == Region.Location)
                return;

            if (_inventoryManager.InventoryState == InventoryState.Crafting)
            {
                return;
            }

            if (_inventoryDragDropManager.IsDragging)
                return;

            // A temporary slot reports its index and turns on the temporary highlight before the
            // cell event is raised.
            if (_isTempItem)
            {
                _inventoryTemporary.CurrentTemporaryPosition = _inventoryIndex;
                _inventoryTemporary.EmitEnableHighlight();
            }
            // The highlighted cell is the slot's own grid coordinates, whatever the cellSize.
            var vector2Int = new Vector2Int(_gridSlot.X, _gridSlot.Y);
            EmitEventUpdateHighlightCell(vector2Int);
        }

        protected void EmitEventUpdateHighlightCell(Vector2Int gridPosition)
        {
            eventUpdateHighlightCell?.Invoke(gridPosition);
        }

        protected virtual void OnMouseExit()
        {
            if(_cursorManager.GameControlState != ControlState.gameplay || _inventoryMovement.CurrentRegion == Region.Location)
                return;

            if (_isTempItem)
            {
                _inventoryTemporary.EmitDisableHighlight();
            }
            EmitEventUnhighlightCell();
        }

        protected void EmitEventUnhighlightCell()
        {
            eventUnHighlightCell?.Invoke();
        }

        /// <summary>
        /// Repeats OnMouseEnter's work on every frame, so the highlight catches up once a drag or
        /// Crafting state that blocked the enter has ended.
        /// </summary>
        protected virtual void OnMouseOver()
        {
            if(_cursorManager.GameControlState != ControlState.gameplay || _inventoryMovement.CurrentRegion == Region.Location)
                return;

            if (_inventoryManager.InventoryState == InventoryState.Crafting)
            {
                return;
            }

            if (_inventoryDragDropManager.IsDragging)
                return;

			if (_isTempItem)
            {
                _inventoryTemporary.CurrentTemporaryPosition = _inventoryIndex;
                _inventoryTemporary.EmitEnableHighlight();
            }
            var vector2Int = new Vector2Int(_gridSlot.X, _gridSlot.Y);
            EmitEventUpdateHighlightCell(vector2Int);
        }
    }
}
