// Stand-in for Unity.Mathematics.noise (Unity.Mathematics package): classic Perlin noise in 2D (Ashima/Gustavson), range about [-1, 1].
#pragma warning disable CS8981 // lower-case type names, as Unity.Mathematics declares them
namespace Unity.Mathematics
{
    public static class noise
    {
        static float4 mod289(float4 x) => x - math.floor(x * (1f / 289f)) * 289f;
        static float4 permute(float4 x) => mod289((34f * x + 1f) * x);
        static float4 taylorInvSqrt(float4 r) => 1.79284291400159f - 0.85373472095314f * r;
        static float2 fade(float2 t) => t * t * t * (t * (t * 6f - 15f) + 10f);

        public static float cnoise(float2 P)
        {
            float4 Pi = math.floor(new float4(P, P)) + new float4(0f, 0f, 1f, 1f);
            float4 Pf = math.frac(new float4(P, P)) - new float4(0f, 0f, 1f, 1f);
            Pi = mod289(Pi);
            float4 ix = new float4(Pi.x, Pi.z, Pi.x, Pi.z);
            float4 iy = new float4(Pi.y, Pi.y, Pi.w, Pi.w);
            float4 fx = new float4(Pf.x, Pf.z, Pf.x, Pf.z);
            float4 fy = new float4(Pf.y, Pf.y, Pf.w, Pf.w);

            float4 i = permute(permute(ix) + iy);
            float4 gx = math.frac(i * (1f / 41f)) * 2f - 1f;
            float4 gy = math.abs(gx) - 0.5f;
            float4 tx = math.floor(gx + 0.5f);
            gx = gx - tx;

            float2 g00 = new float2(gx.x, gy.x);
            float2 g10 = new float2(gx.y, gy.y);
            float2 g01 = new float2(gx.z, gy.z);
            float2 g11 = new float2(gx.w, gy.w);
            float4 norm = taylorInvSqrt(new float4(math.dot(g00, g00), math.dot(g01, g01), math.dot(g10, g10), math.dot(g11, g11)));
            g00 *= norm.x;
            g01 *= norm.y;
            g10 *= norm.z;
            g11 *= norm.w;

            float n00 = math.dot(g00, new float2(fx.x, fy.x));
            float n10 = math.dot(g10, new float2(fx.y, fy.y));
            float n01 = math.dot(g01, new float2(fx.z, fy.z));
            float n11 = math.dot(g11, new float2(fx.w, fy.w));

            float2 fade_xy = fade(Pf.xy);
            float2 n_x = math.lerp(new float2(n00, n01), new float2(n10, n11), fade_xy.x);
            float n_xy = math.lerp(n_x.x, n_x.y, fade_xy.y);
            return 2.3f * n_xy;
        }
    }
}
