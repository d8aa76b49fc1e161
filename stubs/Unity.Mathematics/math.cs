// Stand-in for Unity.Mathematics.math (Unity.Mathematics package): the math functions and constants the game calls, with Unity's formulas.
#pragma warning disable CS8981 // lower-case type names, as Unity.Mathematics declares them
using System;
using System.Numerics;

namespace Unity.Mathematics
{
    public static partial class math
    {
        public enum RotationOrder : byte { XYZ, XZY, YXZ, YZX, ZXY, ZYX, Default = ZXY }

        public const float E = 2.71828182845904523536f;
        public const float PI = 3.14159265358979323846f;
        public const float TAU = 6.28318530717958647692f;
        public const float PI2 = TAU;
        public const float TODEGREES = 57.29577951308232f;
        public const float TORADIANS = 0.017453292519943296f;
        public const float FLT_MIN_NORMAL = 1.175494351e-38f;

        // component-wise helpers
        static float2 map(float2 v, Func<float, float> f) => new float2(f(v.x), f(v.y));
        static float3 map(float3 v, Func<float, float> f) => new float3(f(v.x), f(v.y), f(v.z));
        static float4 map(float4 v, Func<float, float> f) => new float4(f(v.x), f(v.y), f(v.z), f(v.w));

        /// <summary>
        /// Math.Abs throws OverflowException for int.MinValue. Unity's math.abs(int) computes
        /// max(-x, x) in unchecked arithmetic, and for int.MinValue it returns int.MinValue instead
        /// of throwing.
        /// </summary>
        public static int abs(int x) => Math.Abs(x);
        public static float abs(float x) => MathF.Abs(x);
        public static float2 abs(float2 x) => new float2(abs(x.x), abs(x.y));
        public static float3 abs(float3 x) => new float3(abs(x.x), abs(x.y), abs(x.z));
        public static float4 abs(float4 x) => new float4(abs(x.x), abs(x.y), abs(x.z), abs(x.w));

        public static int min(int x, int y) => x < y ? x : y;
        public static float min(float x, float y) => float.IsNaN(y) || x < y ? x : y;
        public static float2 min(float2 x, float2 y) => new float2(min(x.x, y.x), min(x.y, y.y));
        public static float3 min(float3 x, float3 y) => new float3(min(x.x, y.x), min(x.y, y.y), min(x.z, y.z));
        public static float4 min(float4 x, float4 y) => new float4(min(x.x, y.x), min(x.y, y.y), min(x.z, y.z), min(x.w, y.w));
        public static int max(int x, int y) => x > y ? x : y;
        public static float max(float x, float y) => float.IsNaN(y) || x > y ? x : y;
        public static float2 max(float2 x, float2 y) => new float2(max(x.x, y.x), max(x.y, y.y));
        public static float3 max(float3 x, float3 y) => new float3(max(x.x, y.x), max(x.y, y.y), max(x.z, y.z));
        public static float4 max(float4 x, float4 y) => new float4(max(x.x, y.x), max(x.y, y.y), max(x.z, y.z), max(x.w, y.w));

        public static int clamp(int x, int a, int b) => max(a, min(b, x));
        public static float clamp(float x, float a, float b) => max(a, min(b, x));
        public static float2 clamp(float2 x, float2 a, float2 b) => max(a, min(b, x));
        public static float3 clamp(float3 x, float3 a, float3 b) => max(a, min(b, x));
        public static float4 clamp(float4 x, float4 a, float4 b) => max(a, min(b, x));
        public static float saturate(float x) => clamp(x, 0f, 1f);
        public static float2 saturate(float2 x) => clamp(x, 0f, 1f);
        public static float3 saturate(float3 x) => clamp(x, 0f, 1f);
        public static float4 saturate(float4 x) => clamp(x, 0f, 1f);

        public static float lerp(float x, float y, float s) => x + s * (y - x);
        public static float2 lerp(float2 x, float2 y, float s) => x + s * (y - x);
        public static float3 lerp(float3 x, float3 y, float s) => x + s * (y - x);
        public static float4 lerp(float4 x, float4 y, float s) => x + s * (y - x);
        public static float2 lerp(float2 x, float2 y, float2 s) => x + s * (y - x);
        public static float3 lerp(float3 x, float3 y, float3 s) => x + s * (y - x);
        public static float4 lerp(float4 x, float4 y, float4 s) => x + s * (y - x);
        public static float unlerp(float a, float b, float x) => (x - a) / (b - a);
        public static float2 unlerp(float2 a, float2 b, float2 x) => (x - a) / (b - a);
        public static float3 unlerp(float3 a, float3 b, float3 x) => (x - a) / (b - a);
        public static float remap(float a, float b, float c, float d, float x) => lerp(c, d, unlerp(a, b, x));
        public static float2 remap(float2 a, float2 b, float2 c, float2 d, float2 x) => lerp(c, d, unlerp(a, b, x));
        public static float3 remap(float3 a, float3 b, float3 c, float3 d, float3 x) => lerp(c, d, unlerp(a, b, x));

        public static float floor(float x) => MathF.Floor(x);
        public static float2 floor(float2 x) => map(x, MathF.Floor);
        public static float3 floor(float3 x) => map(x, MathF.Floor);
        public static float4 floor(float4 x) => map(x, MathF.Floor);
        public static float frac(float x) => x - floor(x);
        public static float2 frac(float2 x) => x - floor(x);
        public static float3 frac(float3 x) => x - floor(x);
        public static float4 frac(float4 x) => x - floor(x);
        public static float fmod(float x, float y) => x % y;
        public static float2 fmod(float2 x, float2 y) => x % y;
        public static float3 fmod(float3 x, float3 y) => x % y;
        public static float pow(float x, float y) => MathF.Pow(x, y);
        public static float exp(float x) => MathF.Exp(x);
        public static float sqrt(float x) => MathF.Sqrt(x);
        public static float2 sqrt(float2 x) => map(x, MathF.Sqrt);
        public static float3 sqrt(float3 x) => map(x, MathF.Sqrt);
        public static float rsqrt(float x) => 1f / sqrt(x);
        public static float2 rsqrt(float2 x) => 1f / sqrt(x);
        public static float3 rsqrt(float3 x) => 1f / sqrt(x);
        public static float rcp(float x) => 1f / x;

        public static float sin(float x) => MathF.Sin(x);
        public static float3 sin(float3 x) => map(x, MathF.Sin);
        public static float cos(float x) => MathF.Cos(x);
        public static float3 cos(float3 x) => map(x, MathF.Cos);
        public static float tan(float x) => MathF.Tan(x);
        public static float acos(float x) => MathF.Acos(x);
        public static void sincos(float x, out float s, out float c) { s = sin(x); c = cos(x); }
        public static void sincos(float3 x, out float3 s, out float3 c) { s = sin(x); c = cos(x); }
        public static float radians(float x) => x * TORADIANS;
        public static float3 radians(float3 x) => x * TORADIANS;

        public static bool isnan(float x) => float.IsNaN(x);
        public static bool2 isnan(float2 x) => new bool2(isnan(x.x), isnan(x.y));
        public static bool3 isnan(float3 x) => new bool3(isnan(x.x), isnan(x.y), isnan(x.z));
        public static bool4 isnan(float4 x) => new bool4(isnan(x.x), isnan(x.y), isnan(x.z), isnan(x.w));
        public static bool any(bool2 x) => x.x || x.y;
        public static bool any(bool3 x) => x.x || x.y || x.z;
        public static bool any(bool4 x) => x.x || x.y || x.z || x.w;
        public static bool all(bool2 x) => x.x && x.y;
        public static bool all(bool3 x) => x.x && x.y && x.z;
        public static bool all(bool4 x) => x.x && x.y && x.z && x.w;
        public static float select(float a, float b, bool c) => c ? b : a;
        public static float2 select(float2 a, float2 b, bool c) => c ? b : a;
        public static float3 select(float3 a, float3 b, bool c) => c ? b : a;
        public static float4 select(float4 a, float4 b, bool c) => c ? b : a;
        public static int countbits(int x) => BitOperations.PopCount((uint)x);
        public static int countbits(uint x) => BitOperations.PopCount(x);

        public static float dot(float x, float y) => x * y;
        public static float dot(float2 x, float2 y) => x.x * y.x + x.y * y.y;
        public static float dot(float3 x, float3 y) => x.x * y.x + x.y * y.y + x.z * y.z;
        public static float dot(float4 x, float4 y) => x.x * y.x + x.y * y.y + x.z * y.z + x.w * y.w;
        public static float dot(quaternion a, quaternion b) => dot(a.value, b.value);
        public static float3 cross(float3 x, float3 y) => new float3(x.y * y.z - x.z * y.y, x.z * y.x - x.x * y.z, x.x * y.y - x.y * y.x);
        public static float length(float x) => abs(x);
        public static float length(float2 x) => sqrt(dot(x, x));
        public static float length(float3 x) => sqrt(dot(x, x));
        public static float length(float4 x) => sqrt(dot(x, x));
        public static float lengthsq(float2 x) => dot(x, x);
        public static float lengthsq(float3 x) => dot(x, x);
        public static float distance(float x, float y) => abs(y - x);
        public static float distance(float2 x, float2 y) => length(y - x);
        public static float distance(float3 x, float3 y) => length(y - x);
        public static float distancesq(float2 x, float2 y) => lengthsq(y - x);
        public static float distancesq(float3 x, float3 y) => lengthsq(y - x);
        public static float2 normalize(float2 x) => rsqrt(dot(x, x)) * x;
        public static float3 normalize(float3 x) => rsqrt(dot(x, x)) * x;
        public static float4 normalize(float4 x) => rsqrt(dot(x, x)) * x;
        public static float2 normalizesafe(float2 x, float2 defaultvalue = new float2())
        {
            float len = dot(x, x);
            return select(defaultvalue, x * rsqrt(len), len > FLT_MIN_NORMAL);
        }
        public static float3 normalizesafe(float3 x, float3 defaultvalue = new float3())
        {
            float len = dot(x, x);
            return select(defaultvalue, x * rsqrt(len), len > FLT_MIN_NORMAL);
        }

        public static float3 up() => new float3(0f, 1f, 0f);
        public static float3 down() => new float3(0f, -1f, 0f);
        public static float3 forward() => new float3(0f, 0f, 1f);
        public static float3 back() => new float3(0f, 0f, -1f);
        public static float3 right() => new float3(1f, 0f, 0f);
        public static float3 forward(quaternion q) => mul(q, new float3(0f, 0f, 1f));

        // quaternions
        public static quaternion mul(quaternion a, quaternion b)
        {
            float4 x = a.value, y = b.value;
            return new quaternion(x.w * y.x + (x.x * y.w + x.y * y.z) - x.z * y.y, x.w * y.y + (x.y * y.w + x.z * y.x) - x.x * y.z,
                x.w * y.z + (x.z * y.w + x.x * y.y) - x.y * y.x, x.w * y.w - (x.x * y.x + x.y * y.y) - x.z * y.z);
        }
        public static float3 mul(quaternion q, float3 v)
        {
            float3 t = 2 * cross(q.value.xyz, v);
            return v + q.value.w * t + cross(q.value.xyz, t);
        }
        public static float3 rotate(quaternion q, float3 v) => mul(q, v);
        public static quaternion normalize(quaternion q) { float4 x = q.value; return new quaternion(rsqrt(dot(x, x)) * x); }
        public static quaternion normalizesafe(quaternion q)
        {
            float4 x = q.value;
            float len = dot(x, x);
            return new quaternion(select(quaternion.identity.value, x * rsqrt(len), len > FLT_MIN_NORMAL));
        }
        public static quaternion inverse(quaternion q) { float4 x = q.value; return new quaternion(rcp(dot(x, x)) * x * new float4(-1f, -1f, -1f, 1f)); }
        public static quaternion nlerp(quaternion q1, quaternion q2, float t)
        {
            float dt = dot(q1, q2);
            if (dt < 0f) q2.value = -q2.value;
            return normalize(new quaternion(lerp(q1.value, q2.value, t)));
        }
        public static quaternion slerp(quaternion q1, quaternion q2, float t)
        {
            float dt = dot(q1, q2);
            if (dt < 0f) { dt = -dt; q2.value = -q2.value; }
            if (dt < 0.9995f)
            {
                float angle = acos(dt);
                float s = rsqrt(1f - dt * dt);
                float w1 = sin(angle * (1f - t)) * s;
                float w2 = sin(angle * t) * s;
                return new quaternion(q1.value * w1 + q2.value * w2);
            }
            return nlerp(q1, q2, t);
        }

        // matrices
        public static float3 mul(float3x3 a, float3 b) => a.c0 * b.x + a.c1 * b.y + a.c2 * b.z;
        public static float3x3 mul(float3x3 a, float3x3 b) => new float3x3(mul(a, b.c0), mul(a, b.c1), mul(a, b.c2));
        public static float4 mul(float4x4 a, float4 b) => a.c0 * b.x + a.c1 * b.y + a.c2 * b.z + a.c3 * b.w;
        public static float4x4 mul(float4x4 a, float4x4 b) => new float4x4(mul(a, b.c0), mul(a, b.c1), mul(a, b.c2), mul(a, b.c3));
        public static float3 transform(float4x4 a, float3 b) => (a.c0 * b.x + a.c1 * b.y + a.c2 * b.z + a.c3).xyz;
        public static float3 rotate(float4x4 a, float3 b) => (a.c0 * b.x + a.c1 * b.y + a.c2 * b.z).xyz;
    }
}
