using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// Builds flat disc meshes in the XY plane, facing -Z, centred on the origin.
    /// </summary>
    public static class MeshCircleUtilities
    {
        /// <summary>
        /// A disc of the given radius; each subdivision adds eight segments to its rim.
        /// </summary>
        public static Mesh Generate(float radius, int subdivisions)
        {
            var segments = Mathf.Max(1, subdivisions) * 8;
            var vertices = new Vector3[segments + 1];
            var normals = new Vector3[segments + 1];
            var uv = new Vector2[segments + 1];
            var triangles = new int[segments * 3];

            vertices[0] = Vector3.zero;
            normals[0] = Vector3.back;
            uv[0] = new Vector2(0.5f, 0.5f);
            for (var i = 0; i < segments; i++)
            {
                var angle = 2f * Mathf.PI * i / segments;
                var direction = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));
                vertices[i + 1] = new Vector3(direction.x * radius, direction.y * radius, 0f);
                normals[i + 1] = Vector3.back;
                uv[i + 1] = new Vector2(0.5f, 0.5f) + direction * 0.5f;

                // Clockwise seen from -Z, so the front face looks along the normal.
                triangles[i * 3] = 0;
                triangles[i * 3 + 1] = (i + 1) % segments + 1;
                triangles[i * 3 + 2] = i + 1;
            }

            var mesh = new Mesh
            {
                name = "Circle",
                vertices = vertices,
                normals = normals,
                uv = uv,
                triangles = triangles
            };
            mesh.RecalculateBounds();
            return mesh;
        }
    }
}
