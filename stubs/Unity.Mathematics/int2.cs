// Stand-in for Unity.Mathematics.int2 (Unity.Mathematics package): 2-component int vector.
using System;

namespace Unity.Mathematics
{
    [Serializable]
    public partial struct int2 : IEquatable<int2>
    {
        public int x, y;
        public static readonly int2 zero;

        public int2(int x, int y) { this.x = x; this.y = y; }
        public int2(int v) { x = v; y = v; }

        public static implicit operator int2(int v) => new int2(v);
        public static explicit operator int2(float2 v) => new int2((int)v.x, (int)v.y);
        public static explicit operator int2(float v) => new int2((int)v);

        public static int2 operator +(int2 a, int2 b) => new int2(a.x + b.x, a.y + b.y);
        public static int2 operator +(int2 a, int b) => new int2(a.x + b, a.y + b);
        public static int2 operator +(int a, int2 b) => new int2(a + b.x, a + b.y);
        public static int2 operator -(int2 a, int2 b) => new int2(a.x - b.x, a.y - b.y);
        public static int2 operator -(int2 a, int b) => new int2(a.x - b, a.y - b);
        public static int2 operator -(int a, int2 b) => new int2(a - b.x, a - b.y);
        public static int2 operator *(int2 a, int2 b) => new int2(a.x * b.x, a.y * b.y);
        public static int2 operator *(int2 a, int b) => new int2(a.x * b, a.y * b);
        public static int2 operator *(int a, int2 b) => new int2(a * b.x, a * b.y);
        public static int2 operator /(int2 a, int2 b) => new int2(a.x / b.x, a.y / b.y);
        public static int2 operator /(int2 a, int b) => new int2(a.x / b, a.y / b);
        public static int2 operator /(int a, int2 b) => new int2(a / b.x, a / b.y);
        public static int2 operator %(int2 a, int2 b) => new int2(a.x % b.x, a.y % b.y);
        public static int2 operator %(int2 a, int b) => new int2(a.x % b, a.y % b);
        public static int2 operator %(int a, int2 b) => new int2(a % b.x, a % b.y);
        public static int2 operator -(int2 v) => new int2(-v.x, -v.y);
        public static int2 operator +(int2 v) => v;
        public static int2 operator ++(int2 v) => v + 1;
        public static int2 operator --(int2 v) => v - 1;
        public static bool2 operator <(int2 a, int2 b) => new bool2(a.x < b.x, a.y < b.y);
        public static bool2 operator <(int2 a, int b) => new bool2(a.x < b, a.y < b);
        public static bool2 operator <(int a, int2 b) => new bool2(a < b.x, a < b.y);
        public static bool2 operator <=(int2 a, int2 b) => new bool2(a.x <= b.x, a.y <= b.y);
        public static bool2 operator <=(int2 a, int b) => new bool2(a.x <= b, a.y <= b);
        public static bool2 operator <=(int a, int2 b) => new bool2(a <= b.x, a <= b.y);
        public static bool2 operator >(int2 a, int2 b) => new bool2(a.x > b.x, a.y > b.y);
        public static bool2 operator >(int2 a, int b) => new bool2(a.x > b, a.y > b);
        public static bool2 operator >(int a, int2 b) => new bool2(a > b.x, a > b.y);
        public static bool2 operator >=(int2 a, int2 b) => new bool2(a.x >= b.x, a.y >= b.y);
        public static bool2 operator >=(int2 a, int b) => new bool2(a.x >= b, a.y >= b);
        public static bool2 operator >=(int a, int2 b) => new bool2(a >= b.x, a >= b.y);
        public static bool2 operator ==(int2 a, int2 b) => new bool2(a.x == b.x, a.y == b.y);
        public static bool2 operator ==(int2 a, int b) => new bool2(a.x == b, a.y == b);
        public static bool2 operator ==(int a, int2 b) => new bool2(a == b.x, a == b.y);
        public static bool2 operator !=(int2 a, int2 b) => new bool2(a.x != b.x, a.y != b.y);
        public static bool2 operator !=(int2 a, int b) => new bool2(a.x != b, a.y != b);
        public static bool2 operator !=(int a, int2 b) => new bool2(a != b.x, a != b.y);

        /// <summary>
        /// Any index other than 0 or 1 always throws ArgumentException in this stub. Unity's int2
        /// checks only when ENABLE_UNITY_COLLECTIONS_CHECKS is defined, and otherwise indexes
        /// through a pointer with no bounds check.
        /// </summary>
        public int this[int index]
        {
            get => index switch { 0 => x, 1 => y, _ => throw new ArgumentException("index must be between[0...1]") };
            set { switch (index) { case 0: x = value; break; case 1: y = value; break; default: throw new ArgumentException("index must be between[0...1]"); } }
        }

        public bool Equals(int2 rhs) => x == rhs.x && y == rhs.y;
        public override bool Equals(object o) => o is int2 v && Equals(v);
        /// <summary>
        /// Unity hashes with math.hash(this), so these values differ from Unity's. HashCode.Combine
        /// is also seeded per process, so they change from run to run.
        /// </summary>
        public override int GetHashCode() => HashCode.Combine(x, y);
        public override string ToString() => string.Format("int2({0}, {1})", x, y);
    }
}
