using System.Collections.Generic;

namespace NORDEVEX
{
    // A weighted table: each value owns a range as wide as its chance; a roll lands in one range.
    public class ChancefTable<T>
    {
        public struct Range
        {
            public float min;
            public float max;
            public T value;
        }

        public List<Range> ranges = new List<Range>();
        private float _maxRange;

        public bool CanRoll => ranges.Count > 0;

        // Zero or negative chances own no range and are never rolled.
        public void AddRange(float chance, T value)
        {
            if (chance <= 0) return;
            ranges.Add(new Range { min = _maxRange, max = _maxRange + chance, value = value });
            _maxRange += chance;
        }

        // Rolls between 0 and the sum of the chances, so the chances need not add up to 1 or 100.
        public T RollWithinMaxRange(URandom uRandom)
        {
            if (ranges.Count == 0) return default;
            var roll = uRandom.NextFloat(0, _maxRange);
            foreach (var range in ranges)
            {
                if (roll < range.max) return range.value;
            }

            return ranges[ranges.Count - 1].value;
        }
    }
}
