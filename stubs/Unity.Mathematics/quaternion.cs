// Stand-in for Unity.Mathematics.quaternion (Unity.Mathematics package): rotation quaternion with Unity's formulas.
#pragma warning disable CS8981 // lower-case type names, as Unity.Mathematics declares them
using System;

namespace Unity.Mathematics
{
    [Serializable]
    public partial struct quaternion : IEquatable<quaternion>
    {
        public float4 value;
        public static readonly quaternion identity = new quaternion(0f, 0f, 0f, 1f);

        public quaternion(float x, float y, float z, float w) { value = new float4(x, y, z, w); }
        public quaternion(float4 value) { this.value = value; }

        // Unity's branch-free conversion from an orthonormal rotation matrix, written out per component.
        public quaternion(float3x3 m)
        {
            float3 u = m.c0, v = m.c1, w = m.c2;
            bool un = float.IsNegative(u.x);
            float t = v.y + (un ? -w.z : w.z);
            bool tn = float.IsNegative(t);
            float tr = 1f + math.abs(u.x);
            float4 q = new float4(tr + (tn ? -t : t), u.y + (un ^ tn ? v.x : -v.x), w.x + (tn ? u.z : -u.z), v.z + (un ? w.y : -w.y));
            if (un) q = new float4(q.z, q.w, q.x, q.y);
            if (!tn) q = new float4(q.w, q.z, q.y, q.x);
            value = math.normalize(q);
        }

        public static implicit operator quaternion(float4 v) => new quaternion(v);
        public static implicit operator quaternion(UnityEngine.Quaternion q) => new quaternion(q.x, q.y, q.z, q.w);
        public static implicit operator UnityEngine.Quaternion(quaternion q) => new UnityEngine.Quaternion(q.value.x, q.value.y, q.value.z, q.value.w);

        public static quaternion AxisAngle(float3 axis, float angle)
        {
            math.sincos(0.5f * angle, out float s, out float c);
            return new quaternion(new float4(axis * s, c));
        }

        public static quaternion EulerXYZ(float3 xyz)
        {
            math.sincos(0.5f * xyz, out float3 s, out float3 c);
            return new quaternion(s.x * c.y * c.z - s.y * s.z * c.x, s.y * c.x * c.z + s.x * s.z * c.y, s.z * c.x * c.y - s.x * s.y * c.z, c.x * c.y * c.z + s.y * s.z * s.x);
        }
        public static quaternion EulerXZY(float3 xyz)
        {
            math.sincos(0.5f * xyz, out float3 s, out float3 c);
            return new quaternion(s.x * c.y * c.z + s.y * s.z * c.x, s.y * c.x * c.z + s.x * s.z * c.y, s.z * c.x * c.y - s.x * s.y * c.z, c.x * c.y * c.z - s.y * s.z * s.x);
        }
        public static quaternion EulerYXZ(float3 xyz)
        {
            math.sincos(0.5f * xyz, out float3 s, out float3 c);
            return new quaternion(s.x * c.y * c.z - s.y * s.z * c.x, s.y * c.x * c.z + s.x * s.z * c.y, s.z * c.x * c.y + s.x * s.y * c.z, c.x * c.y * c.z - s.y * s.z * s.x);
        }
        public static quaternion EulerYZX(float3 xyz)
        {
            math.sincos(0.5f * xyz, out float3 s, out float3 c);
            return new quaternion(s.x * c.y * c.z - s.y * s.z * c.x, s.y * c.x * c.z - s.x * s.z * c.y, s.z * c.x * c.y + s.x * s.y * c.z, c.x * c.y * c.z + s.y * s.z * s.x);
        }
        public static quaternion EulerZXY(float3 xyz)
        {
            math.sincos(0.5f * xyz, out float3 s, out float3 c);
            return new quaternion(s.x * c.y * c.z + s.y * s.z * c.x, s.y * c.x * c.z - s.x * s.z * c.y, s.z * c.x * c.y - s.x * s.y * c.z, c.x * c.y * c.z + s.y * s.z * s.x);
        }
        public static quaternion EulerZYX(float3 xyz)
        {
            math.sincos(0.5f * xyz, out float3 s, out float3 c);
            return new quaternion(s.x * c.y * c.z + s.y * s.z * c.x, s.y * c.x * c.z - s.x * s.z * c.y, s.z * c.x * c.y + s.x * s.y * c.z, c.x * c.y * c.z - s.y * s.x * s.z);
        }

        public static quaternion Euler(float3 xyz, math.RotationOrder order = math.RotationOrder.ZXY)
        {
            switch (order)
            {
                case math.RotationOrder.XYZ: return EulerXYZ(xyz);
                case math.RotationOrder.XZY: return EulerXZY(xyz);
                case math.RotationOrder.YXZ: return EulerYXZ(xyz);
                case math.RotationOrder.YZX: return EulerYZX(xyz);
                case math.RotationOrder.ZXY: return EulerZXY(xyz);
                case math.RotationOrder.ZYX: return EulerZYX(xyz);
                default: return identity;
            }
        }
        public static quaternion Euler(float x, float y, float z, math.RotationOrder order = math.RotationOrder.Default) => Euler(new float3(x, y, z), order);

        public static quaternion RotateY(float angle) { math.sincos(0.5f * angle, out float s, out float c); return new quaternion(0f, s, 0f, c); }

        public static quaternion LookRotation(float3 forward, float3 up)
        {
            float3 t = math.normalize(math.cross(up, forward));
            return new quaternion(new float3x3(t, math.cross(forward, t), forward));
        }

        public static quaternion LookRotationSafe(float3 forward, float3 up)
        {
            float forwardLengthSq = math.dot(forward, forward);
            float upLengthSq = math.dot(up, up);
            forward *= math.rsqrt(forwardLengthSq);
            up *= math.rsqrt(upLengthSq);
            float3 t = math.cross(up, forward);
            float tLengthSq = math.dot(t, t);
            t *= math.rsqrt(tLengthSq);
            float mn = math.min(math.min(forwardLengthSq, upLengthSq), tLengthSq);
            float mx = math.max(math.max(forwardLengthSq, upLengthSq), tLengthSq);
            bool accept = mn > 1e-35f && mx < 1e35f && float.IsFinite(forwardLengthSq) && float.IsFinite(upLengthSq) && float.IsFinite(tLengthSq);
            return accept ? new quaternion(new float3x3(t, math.cross(forward, t), forward)) : identity;
        }

        public bool Equals(quaternion x) => value.x == x.value.x && value.y == x.value.y && value.z == x.value.z && value.w == x.value.w;
        public override bool Equals(object x) => x is quaternion q && Equals(q);
        public override int GetHashCode() => value.GetHashCode();
        public override string ToString() => string.Format("quaternion({0}f, {1}f, {2}f, {3}f)", value.x, value.y, value.z, value.w);
    }
}
