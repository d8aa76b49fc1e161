// Stand-in for Unity.Mathematics.float3x2, float3x3 and float4x4 (Unity.Mathematics package): column-major matrices.
using System;

namespace Unity.Mathematics
{
    [Serializable]
    public struct float3x2
    {
        public float3 c0, c1;
        public float3x2(float3 c0, float3 c1) { this.c0 = c0; this.c1 = c1; }
    }

    [Serializable]
    public struct float3x3
    {
        public float3 c0, c1, c2;

        public float3x3(float3 c0, float3 c1, float3 c2) { this.c0 = c0; this.c1 = c1; this.c2 = c2; }
        public float3x3(quaternion q)
        {
            float4 v = q.value;
            float4 v2 = v + v;
            c0 = new float3(v2.y * -v.y - v2.z * v.z + 1f, v2.y * v.x - v2.z * -v.w, v2.y * -v.w - v2.z * -v.x);
            c1 = new float3(v2.z * -v.w - v2.x * -v.y, v2.z * -v.z - v2.x * v.x + 1f, v2.z * v.y - v2.x * -v.w);
            c2 = new float3(v2.x * v.z - v2.y * -v.w, v2.x * -v.w - v2.y * -v.z, v2.x * -v.x - v2.y * v.y + 1f);
        }

        /// <summary>
        /// Unity.Mathematics returns the column by reference, so m[1].x = 5 changes the matrix
        /// there; this indexer returns a copy, so change a column by reading it, editing it and
        /// setting it back.
        /// </summary>
        public float3 this[int index]
        {
            get => index switch { 0 => c0, 1 => c1, 2 => c2, _ => throw new ArgumentException("index must be between[0...2]") };
            set { switch (index) { case 0: c0 = value; break; case 1: c1 = value; break; case 2: c2 = value; break; default: throw new ArgumentException("index must be between[0...2]"); } }
        }
        public override string ToString() => $"float3x3({c0.x}f, {c1.x}f, {c2.x}f,  {c0.y}f, {c1.y}f, {c2.y}f,  {c0.z}f, {c1.z}f, {c2.z}f)";
    }

    [Serializable]
    public struct float4x4
    {
        public float4 c0, c1, c2, c3;
        public static readonly float4x4 identity = new float4x4(new float4(1, 0, 0, 0), new float4(0, 1, 0, 0), new float4(0, 0, 1, 0), new float4(0, 0, 0, 1));

        public float4x4(float4 c0, float4 c1, float4 c2, float4 c3) { this.c0 = c0; this.c1 = c1; this.c2 = c2; this.c3 = c3; }
        public float4x4(float3x3 rotation, float3 translation)
        {
            c0 = new float4(rotation.c0, 0f); c1 = new float4(rotation.c1, 0f); c2 = new float4(rotation.c2, 0f); c3 = new float4(translation, 1f);
        }
        public float4x4(quaternion rotation, float3 translation) : this(new float3x3(rotation), translation) { }

        public static implicit operator float4x4(UnityEngine.Matrix4x4 m) => new float4x4(m.GetColumn(0), m.GetColumn(1), m.GetColumn(2), m.GetColumn(3));
        public static implicit operator UnityEngine.Matrix4x4(float4x4 m) => new UnityEngine.Matrix4x4(m.c0, m.c1, m.c2, m.c3);

        public static float4x4 TRS(float3 translation, quaternion rotation, float3 scale)
        {
            float3x3 r = new float3x3(rotation);
            return new float4x4(new float4(r.c0 * scale.x, 0f), new float4(r.c1 * scale.y, 0f), new float4(r.c2 * scale.z, 0f), new float4(translation, 1f));
        }
        public static float4x4 Scale(float s) => new float4x4(new float4(s, 0f, 0f, 0f), new float4(0f, s, 0f, 0f), new float4(0f, 0f, s, 0f), new float4(0f, 0f, 0f, 1f));
        public static float4x4 Scale(float x, float y, float z) => new float4x4(new float4(x, 0f, 0f, 0f), new float4(0f, y, 0f, 0f), new float4(0f, 0f, z, 0f), new float4(0f, 0f, 0f, 1f));
        public static float4x4 Scale(float3 scales) => Scale(scales.x, scales.y, scales.z);

        /// <summary>
        /// This indexer also returns a copy of the column, where Unity.Mathematics returns a
        /// reference.
        /// </summary>
        public float4 this[int index]
        {
            get => index switch { 0 => c0, 1 => c1, 2 => c2, 3 => c3, _ => throw new ArgumentException("index must be between[0...3]") };
            set { switch (index) { case 0: c0 = value; break; case 1: c1 = value; break; case 2: c2 = value; break; case 3: c3 = value; break; default: throw new ArgumentException("index must be between[0...3]"); } }
        }
        public override string ToString() => $"float4x4({c0.x}f, {c1.x}f, {c2.x}f, {c3.x}f,  {c0.y}f, {c1.y}f, {c2.y}f, {c3.y}f,  {c0.z}f, {c1.z}f, {c2.z}f, {c3.z}f,  {c0.w}f, {c1.w}f, {c2.w}f, {c3.w}f)";
    }
}
