// Stand-in for Unity.Mathematics.float2 (Unity.Mathematics package): 2-component float vector.
using System;

namespace Unity.Mathematics
{
    [Serializable]
    public partial struct float2 : IEquatable<float2>
    {
        public float x, y;
        public static readonly float2 zero;

        public float2(float x, float y) { this.x = x; this.y = y; }
        public float2(float v) { x = v; y = v; }
        public float2(int v) { x = v; y = v; }
        public float2(int2 v) { x = v.x; y = v.y; }

        public static implicit operator float2(float v) => new float2(v);
        public static implicit operator float2(int v) => new float2(v);
        public static implicit operator float2(int2 v) => new float2(v);
        public static explicit operator float2(double v) => new float2((float)v);
        public static implicit operator float2(UnityEngine.Vector2 v) => new float2(v.x, v.y);
        public static implicit operator UnityEngine.Vector2(float2 v) => new UnityEngine.Vector2(v.x, v.y);

        public static float2 operator +(float2 a, float2 b) => new float2(a.x + b.x, a.y + b.y);
        public static float2 operator +(float2 a, float b) => new float2(a.x + b, a.y + b);
        public static float2 operator +(float a, float2 b) => new float2(a + b.x, a + b.y);
        public static float2 operator -(float2 a, float2 b) => new float2(a.x - b.x, a.y - b.y);
        public static float2 operator -(float2 a, float b) => new float2(a.x - b, a.y - b);
        public static float2 operator -(float a, float2 b) => new float2(a - b.x, a - b.y);
        public static float2 operator *(float2 a, float2 b) => new float2(a.x * b.x, a.y * b.y);
        public static float2 operator *(float2 a, float b) => new float2(a.x * b, a.y * b);
        public static float2 operator *(float a, float2 b) => new float2(a * b.x, a * b.y);
        public static float2 operator /(float2 a, float2 b) => new float2(a.x / b.x, a.y / b.y);
        public static float2 operator /(float2 a, float b) => new float2(a.x / b, a.y / b);
        public static float2 operator /(float a, float2 b) => new float2(a / b.x, a / b.y);
        public static float2 operator %(float2 a, float2 b) => new float2(a.x % b.x, a.y % b.y);
        public static float2 operator %(float2 a, float b) => new float2(a.x % b, a.y % b);
        public static float2 operator %(float a, float2 b) => new float2(a % b.x, a % b.y);
        public static float2 operator -(float2 v) => new float2(-v.x, -v.y);
        public static float2 operator +(float2 v) => v;
        public static float2 operator ++(float2 v) => v + 1;
        public static float2 operator --(float2 v) => v - 1;
        public static bool2 operator <(float2 a, float2 b) => new bool2(a.x < b.x, a.y < b.y);
        public static bool2 operator <(float2 a, float b) => new bool2(a.x < b, a.y < b);
        public static bool2 operator <(float a, float2 b) => new bool2(a < b.x, a < b.y);
        public static bool2 operator <=(float2 a, float2 b) => new bool2(a.x <= b.x, a.y <= b.y);
        public static bool2 operator <=(float2 a, float b) => new bool2(a.x <= b, a.y <= b);
        public static bool2 operator <=(float a, float2 b) => new bool2(a <= b.x, a <= b.y);
        public static bool2 operator >(float2 a, float2 b) => new bool2(a.x > b.x, a.y > b.y);
        public static bool2 operator >(float2 a, float b) => new bool2(a.x > b, a.y > b);
        public static bool2 operator >(float a, float2 b) => new bool2(a > b.x, a > b.y);
        public static bool2 operator >=(float2 a, float2 b) => new bool2(a.x >= b.x, a.y >= b.y);
        public static bool2 operator >=(float2 a, float b) => new bool2(a.x >= b, a.y >= b);
        public static bool2 operator >=(float a, float2 b) => new bool2(a >= b.x, a >= b.y);
        public static bool2 operator ==(float2 a, float2 b) => new bool2(a.x == b.x, a.y == b.y);
        public static bool2 operator ==(float2 a, float b) => new bool2(a.x == b, a.y == b);
        public static bool2 operator ==(float a, float2 b) => new bool2(a == b.x, a == b.y);
        public static bool2 operator !=(float2 a, float2 b) => new bool2(a.x != b.x, a.y != b.y);
        public static bool2 operator !=(float2 a, float b) => new bool2(a.x != b, a.y != b);
        public static bool2 operator !=(float a, float2 b) => new bool2(a != b.x, a != b.y);

        public float this[int index]
        {
            // A bad index always throws here, while Unity checks the index only when collections
            // checks are enabled.
            get => index switch { 0 => x, 1 => y, _ => throw new ArgumentException("index must be between[0...1]") };
            set { switch (index) { case 0: x = value; break; case 1: y = value; break; default: throw new ArgumentException("index must be between[0...1]"); } }
        }

        public bool Equals(float2 rhs) => x == rhs.x && y == rhs.y;
        public override bool Equals(object o) => o is float2 v && Equals(v);
        /// <summary>
        /// Uses System.HashCode, which is seeded per process, so hash values differ from Unity's
        /// math.hash and change between runs of the program.
        /// </summary>
        public override int GetHashCode() => HashCode.Combine(x, y);
        public override string ToString() => string.Format("float2({0}f, {1}f)", x, y);
    }
}
