// Stand-in for UnityEngine.Random (Unity engine): xorshift128 generator seeded like Unity's, with its ranges.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Every member draws from one static xorshift128 state, so each call advances a sequence
    /// shared by all callers. InitState, or assigning state, resets that sequence so it repeats.
    /// The float and int ranges, the sphere points and the rotation are all built on NextUInt.
    /// </summary>
    public static class Random
    {
        [Serializable]
        public struct State
        {
            internal uint s0, s1, s2, s3;
        }

        static State s_State = Seeded((uint)(Environment.TickCount ^ Guid.NewGuid().GetHashCode()));

        static State Seeded(uint seed)
        {
            var st = new State { s0 = seed };
            st.s1 = st.s0 * 1812433253u + 1u;
            st.s2 = st.s1 * 1812433253u + 1u;
            st.s3 = st.s2 * 1812433253u + 1u;
            return st;
        }

        public static void InitState(int seed) { s_State = Seeded((uint)seed); }

        public static State state { get => s_State; set => s_State = value; }

        static uint NextUInt()
        {
            uint t = s_State.s0 ^ (s_State.s0 << 11);
            s_State.s0 = s_State.s1;
            s_State.s1 = s_State.s2;
            s_State.s2 = s_State.s3;
            s_State.s3 = s_State.s3 ^ (s_State.s3 >> 19) ^ t ^ (t >> 8);
            return s_State.s3;
        }

        // 0..1, both ends included.
        static float NextFloat() => (NextUInt() & 0x007FFFFFu) * (1.0f / 8388607.0f);

        public static float value => NextFloat();

        // Both ends included.
        public static float Range(float minInclusive, float maxInclusive)
        {
            float t = NextFloat();
            return minInclusive * t + (1f - t) * maxInclusive;
        }

        // Max excluded; when max < min the result lies in (max, min].
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive < maxExclusive) return (int)(minInclusive + NextUInt() % (uint)(maxExclusive - minInclusive));
            if (minInclusive > maxExclusive) return (int)(minInclusive - NextUInt() % (uint)(minInclusive - maxExclusive));
            return minInclusive;
        }

        public static Vector3 onUnitSphere
        {
            get
            {
                float z = Range(-1f, 1f);
                float a = Range(0f, 2f * Mathf.PI);
                float r = (float)Math.Sqrt(1f - z * z);
                return new Vector3(r * (float)Math.Cos(a), r * (float)Math.Sin(a), z);
            }
        }

        public static Vector3 insideUnitSphere
        {
            get
            {
                Vector3 v = onUnitSphere;
                return v * (float)Math.Pow(NextFloat(), 1.0 / 3.0);
            }
        }

        public static Quaternion rotation
        {
            get
            {
                var q = new Quaternion(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
                return q.normalized;
            }
        }
    }
}
