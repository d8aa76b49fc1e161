/*
 * An Image that throws away its normal mesh and draws a fixed 2×2 grid of quads filling its rect.
 * Each quad maps the full 0–1 UV range, so the texture repeats once per cell.
 */
using UnityEngine;
using UnityEngine.UI;

namespace NORDEVEX {
    public class UIGridImage : Image {
        protected override void OnPopulateMesh(VertexHelper vh) {
            base.OnPopulateMesh(vh);
            // Clear throws away the base mesh, so only the grid quads built below get drawn.
            vh.Clear();

            int rows = 2;
            int cols = 2;
            // For example, a 200×100 rect gives 100×50 cells.
            float cellWidth = rectTransform.rect.width / cols; //cell width
            float cellHeight = rectTransform.rect.height / rows; //cell height


            UIVertex vertex = UIVertex.simpleVert; //vertex of cell
            vertex.color = color; //set color

            // Cell corners below are relative to each cell; cells are offset from the rect's
            // lower-left corner, so the grid lines up with the rect for any pivot.
            Vector2 p0 = new Vector2(0, 0);
            Vector2 p1 = new Vector2(cellWidth, 0);
            Vector2 p2 = new Vector2(cellWidth, cellHeight);
            Vector2 p3 = new Vector2(0, cellHeight);

            int vertexOffset = 0;

            for (int i = 0; i < cols; i++) {
                for (int j = 0; j < rows; j++) {
                    // Columns form the outer loop, so vertices are added column by column. Cell
                    // (i=1, j=0) of a 200×100 rect starts 100 units right of rect.min.
                    Vector2 offset = rectTransform.rect.min + new Vector2(cellWidth * i, cellHeight * j);

                    vertex.position = p0 + offset;
                    vertex.uv0 = new Vector2(0, 0);
                    vh.AddVert(vertex);

                    vertex.position = p1 + offset;
                    vertex.uv0 = new Vector2(1, 0);
                    vh.AddVert(vertex);

                    vertex.position = p2 + offset;
                    vertex.uv0 = new Vector2(1, 1);
                    vh.AddVert(vertex);

                    vertex.position = p3 + offset;
                    vertex.uv0 = new Vector2(0, 1);
                    vh.AddVert(vertex);


                    // These two triangles split the quad along its bottom-left to top-right
                    // diagonal, using the order bottom-left, bottom-right, top-right, top-left.
                    vh.AddTriangle(vertexOffset + 0, vertexOffset + 2, vertexOffset + 3);
                    vh.AddTriangle(vertexOffset + 0, vertexOffset + 1, vertexOffset + 2);

                    // Each cell adds four vertices, so 4 cells give 16 vertices and 8 triangles.
                    vertexOffset += 4;
                }
            }
        }
    }
}
