using System;

namespace NORDEVEX
{
    // The game's own seeded random. The same seed gives the same sequence.
    public class URandom
    {
        private readonly System.Random _random;

        public URandom() : this(Environment.TickCount ^ Guid.NewGuid().GetHashCode())
        {
        }

        public URandom(int seed)
        {
            _random = new System.Random(seed);
        }

        // A fresh seed drawn from UnityEngine.Random, so Random.InitState fixes every seeded roll after it.
        public static URandom CreateSeeded()
        {
            return new URandom(UnityEngine.Random.Range(int.MinValue, int.MaxValue));
        }

        // min included, max excluded.
        public int Next(int min, int max)
        {
            return max <= min ? min : _random.Next(min, max);
        }

        public float NextFloat(float min, float max)
        {
            return min + (float)_random.NextDouble() * (max - min);
        }

        // True with probability chance (0..1).
        public bool Chancef(float chance)
        {
            return _random.NextDouble() < chance;
        }
    }
}
