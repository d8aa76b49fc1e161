using System.Collections.Generic;

namespace NORDEVEX
{
    // The integer form of ChancefTable: each value owns a range as wide as its chance.
    public class ChanceTable<T>
    {
        public struct Range
        {
            public int min;
            public int max;
            public T value;
        }

        public List<Range> ranges = new List<Range>();
        private int _maxRange;

        // Zero or negative chances own no range and are never rolled.
        public void AddRange(int chance, T value)
        {
            if (chance <= 0) return;
            ranges.Add(new Range { min = _maxRange, max = _maxRange + chance, value = value });
            _maxRange += chance;
        }

        // Rolls between 0 and the sum of the chances; an empty table gives default.
        public T Roll(URandom uRandom)
        {
            if (ranges.Count == 0) return default;
            var roll = uRandom.Next(0, _maxRange);
            foreach (var range in ranges)
            {
                if (roll < range.max) return range.value;
            }

            return ranges[ranges.Count - 1].value;
        }
    }
}
