/*
 * Splits a mesh by a plane into two new meshes, one per side. ComputeNewMeshes reads the vertex
 * data once, clips every triangle twice with Clip (once per side), and feeds the resulting
 * polygons to one MeshBuilder per side. The results are exposed through PositiveSideMesh and
 * NegativeSideMesh, which stay null until ComputeNewMeshes has run. Output vertices are never
 * shared: each clipped polygon gets its own copies.
 */
using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// Cuts a mesh in two along a plane given in the mesh's local space. Triangles crossing the
    /// plane are clipped, with positions, normals and UVs interpolated along the cut edges; the
    /// cut is left open. The positive side is the side the plane's normal points to.
    /// </summary>
    public class SliceableMesh
    {
        private readonly Plane _plane;
        private readonly Mesh _mesh;

        public Mesh PositiveSideMesh { get; private set; }
        public Mesh NegativeSideMesh { get; private set; }

        public SliceableMesh(Plane plane, Mesh mesh)
        {
            _plane = plane;
            _mesh = mesh;
        }

        public void ComputeNewMeshes()
        {
            var vertices = _mesh.vertices;
            var normals = _mesh.normals;
            var uv = _mesh.uv;
            var triangles = _mesh.triangles;
            // Normals and UVs are carried only when the source has exactly one per vertex.
            // Otherwise zeros are carried and the builders leave them out of the result.
            var hasNormals = normals.Length == vertices.Length;
            var hasUV = uv.Length == vertices.Length;

            var positive = new MeshBuilder(hasNormals, hasUV);
            var negative = new MeshBuilder(hasNormals, hasUV);
            var corners = new Corner[3];
            // The t + 2 guard ignores a trailing incomplete triangle. triangles holds every
            // submesh's indices, so the output has a single submesh.
            for (var t = 0; t + 2 < triangles.Length; t += 3)
            {
                for (var k = 0; k < 3; k++)
                {
                    var index = triangles[t + k];
                    corners[k] = new Corner
                    {
                        position = vertices[index],
                        normal = hasNormals ? normals[index] : Vector3.zero,
                        uv = hasUV ? uv[index] : Vector2.zero,
                        distance = _plane.GetDistanceToPoint(vertices[index])
                    };
                }

                // Each triangle goes through both clips. A triangle lying wholly on one side
                // yields a full triangle there and nothing on the other.
                positive.AddPolygon(Clip(corners, 1f));
                negative.AddPolygon(Clip(corners, -1f));
            }

            PositiveSideMesh = positive.Build(_mesh.name + " (positive)");
            NegativeSideMesh = negative.Build(_mesh.name + " (negative)");
        }

        /// <summary>
        /// The part of the triangle on one side of the plane (side 1 positive, -1 negative), in
        /// the triangle's winding order: none, a triangle or a quad.
        /// </summary>
        private static List<Corner> Clip(Corner[] triangle, float side)
        {
            var result = new List<Corner>(4);
            for (var i = 0; i < triangle.Length; i++)
            {
                var current = triangle[i];
                var next = triangle[(i + 1) % triangle.Length];
                // A corner exactly on the plane counts as inside for both sides, so both halves
                // keep it.
                var currentInside = current.distance * side >= 0f;
                var nextInside = next.distance * side >= 0f;
                if (currentInside)
                {
                    result.Add(current);
                }

                // When an edge crosses the plane, the cut point is added between current and next,
                // which keeps the winding order.
                if (currentInside != nextInside)
                {
                    // t is the fraction along the edge where distance reaches zero. For example,
                    // distances 2 and -1 give t = 2/3. The denominator can't be zero here, since
                    // the two ends fall on different sides.
                    var t = current.distance / (current.distance - next.distance);
                    result.Add(new Corner
                    {
                        position = Vector3.Lerp(current.position, next.position, t),
                        normal = Vector3.Lerp(current.normal, next.normal, t).normalized,
                        uv = Vector2.Lerp(current.uv, next.uv, t),
                        distance = 0f
                    });
                }
            }

            return result;
        }

        private struct Corner
        {
            public Vector3 position;
            public Vector3 normal;
            public Vector2 uv;
            public float distance;
        }

        private class MeshBuilder
        {
            private readonly bool _hasNormals;
            private readonly bool _hasUV;
            private readonly List<Vector3> _vertices = new List<Vector3>();
            private readonly List<Vector3> _normals = new List<Vector3>();
            private readonly List<Vector2> _uv = new List<Vector2>();
            private readonly List<int> _triangles = new List<int>();

            public MeshBuilder(bool hasNormals, bool hasUV)
            {
                _hasNormals = hasNormals;
                _hasUV = hasUV;
            }

            // A convex polygon becomes a fan of triangles from its first corner.
            public void AddPolygon(List<Corner> polygon)
            {
                // A triangle lying wholly on the other side yields no corners here and adds
                // nothing.
                if (polygon.Count < 3)
                {
                    return;
                }

                var start = _vertices.Count;
                foreach (var corner in polygon)
                {
                    _vertices.Add(corner.position);
                    _normals.Add(corner.normal);
                    _uv.Add(corner.uv);
                }

                // A quad of corners 0 to 3 adds the triangles (0,1,2) and (0,2,3), offset by
                // start.
                for (var i = 1; i + 1 < polygon.Count; i++)
                {
                    _triangles.Add(start);
                    _triangles.Add(start + i);
                    _triangles.Add(start + i + 1);
                }
            }

            public Mesh Build(string name)
            {
                var mesh = new Mesh { name = name };
                mesh.SetVertices(_vertices);
                if (_hasNormals)
                {
                    mesh.SetNormals(_normals);
                }

                if (_hasUV)
                {
                    mesh.SetUVs(0, _uv);
                }

                mesh.SetTriangles(_triangles, 0);
                // When the source had no normals, they are computed from the new triangles.
                if (!_hasNormals)
                {
                    mesh.RecalculateNormals();
                }

                mesh.RecalculateBounds();
                return mesh;
            }
        }
    }
}
