// Stand-in for Unity.Mathematics.Random (Unity.Mathematics package): Unity's xorshift generator; a zero seed or state is rejected as Unity does.
using System;

namespace Unity.Mathematics
{
    [Serializable]
    public struct Random
    {
        public uint state;

        public Random(uint seed)
        {
            state = seed;
            if (seed == 0) throw new ArgumentException("Seed must be non-zero");
            NextState();
        }

        public void InitState(uint seed = 0x6E624EB7u)
        {
            state = seed;
            NextState();
        }

        uint NextState()
        {
            // This check and the argument checks below always throw here, while Unity runs them
            // only when collections checks are enabled.
            if (state == 0) throw new ArgumentException("Invalid state 0. Random object has not been properly initialized");
            uint t = state;
            state ^= state << 13;
            state ^= state >> 17;
            state ^= state << 5;
            return t;
        }

        static float ToFloat01(uint bits) => BitConverter.UInt32BitsToSingle(0x3f800000 | (bits >> 9)) - 1f;

        public int NextInt(int max)
        {
            if (max < 0) throw new ArgumentException("max must be positive");
            return (int)((NextState() * (ulong)max) >> 32);
        }
        public int NextInt(int min, int max)
        {
            if (min > max) throw new ArgumentException("min must be less than or equal to max");
            uint range = (uint)(max - min);
            return (int)(NextState() * (ulong)range >> 32) + min;
        }
        public float NextFloat() => ToFloat01(NextState());
        public float NextFloat(float max) => NextFloat() * max;
        public float NextFloat(float min, float max) => NextFloat() * (max - min) + min;
    }
}
