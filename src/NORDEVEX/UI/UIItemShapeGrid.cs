/*
 * Draws an item's footprint as a UI image made of one quad per grid cell, and shows the item's
 * sprite in a child image. UpdateItem takes the width, height, optional mask and sprite from the
 * item data, then resizes the rect to cellSize times the cell counts. SetAllDirty then triggers
 * OnPopulateMesh, which rebuilds the quads. Cells outside the mask get a fully transparent colour.
 */
using UnityEngine;
using UnityEngine.UI;

namespace NORDEVEX.UI
{
    [ExecuteInEditMode]
    public class UIItemShapeGrid : Image
    {
        #region Fields

        [Header("Grid")] [SerializeField] protected int gridWidth;
        [SerializeField] protected int gridHeight;
        [SerializeField] protected ScriptableMask gridMask;
        [SerializeField] protected Image imgItemIcon;
        [Header("Element")] [SerializeField] protected float cellSize = 108f;

        #endregion
        
        #region Private methods
        /// <summary>
        /// Example: cellSize 108 with a 2x3 grid gives a 216x324 rect. SetAllDirty makes the mesh
        /// rebuild with the new cell count.
        /// </summary>
        protected virtual void UpdateSize()
        {
            var width = this.cellSize * this.gridWidth;
            var height = this.cellSize * this.gridHeight;
            base.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
            base.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
            this.SetAllDirty();
        }

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            base.OnPopulateMesh(vh);
            // Clearing drops the base image geometry, leaving only the cell quads built below.
            vh.Clear();
            var rows = this.gridHeight;
            var cols = this.gridWidth;
            var rect = base.rectTransform.rect;
            var cellWidth = rect.width / cols;
            var cellHeight = rect.height / rows;
            var vertex = UIVertex.simpleVert;
            vertex.color = this.color;
            
            var colorHideCell = new Color32();
            var bottomLeftOfCell = new Vector2(0f, 0f);
            var bottomRightOfCell = new Vector2(cellWidth, 0f);
            var topRightOfCell = new Vector2(cellWidth, cellHeight);
            var topLeftOfCell = new Vector2(0f, cellHeight);
            
            var indices = 0;
            for (int x = 0; x < cols; x++)
            {
                for (int y = 0; y < rows; y++)
                {
                    vertex.color = this.color;
                    if (gridMask != null)
                    {
                        // new Color32() is all zeros, so cells outside the mask are drawn fully
                        // transparent.
                        vertex.color = gridMask.ContainsCell(x, y) ? this.color : colorHideCell;
                    }

                    // rect.position is the bottom-left corner, so cell (x,0) is the bottom row.
                    // Example: at 108 per cell, cell (1,2) starts at 108,216 from that corner.
                    var newPos = rect.position + new Vector2(cellWidth * x, cellHeight * y);

                    vertex.position = bottomLeftOfCell + newPos;
                    vertex.uv0 = new Vector2(0f, 0f);
                    vh.AddVert(vertex);

                    vertex.position = bottomRightOfCell + newPos;
                    vertex.uv0 = new Vector2(1f, 0f);
                    vh.AddVert(vertex);

                    vertex.position = topRightOfCell + newPos;
                    vertex.uv0 = new Vector2(1f, 1f);
                    vh.AddVert(vertex);

                    vertex.position = topLeftOfCell + newPos;
                    vertex.uv0 = new Vector2(0f, 1f);
                    vh.AddVert(vertex);

                    // Two triangles per quad use its four vertices, counting from indices.
                    vh.AddTriangle(indices, indices + 2, indices + 3);
                    vh.AddTriangle(indices, indices + 1, indices + 2);

                    indices += 4;
                }
            }
        }

        #endregion

        #region Public methods
        public virtual void UpdateItem(InventoryItemData itemData)
        {
            gridWidth = itemData.width;
            gridHeight = itemData.height;
            gridMask = itemData.hasMask ? itemData.mask : null;
            imgItemIcon.sprite = itemData.sprite;
            UpdateSize();
        }

        /// <summary>
        /// Matches the size UpdateSize applies, so callers can lay out around the grid before it
        /// rebuilds.
        /// </summary>
        public Vector2 GetPrefSize()
        {
            return new Vector2(this.cellSize * this.gridWidth, this.cellSize * this.gridHeight);
        }
        
        #endregion
    }
}
