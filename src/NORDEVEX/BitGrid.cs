/*
 * Keeps a flat row-major array of booleans for a fixed width by height grid of Vector2Int cells;
 * Contains is the bounds check, and the indexer does none of its own.
 */
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// A width by height mask of flags, used to mark the cells a combination rule reaches.
    /// </summary>
    public class BitGrid
    {
        private readonly int _width;
        private readonly int _height;
        private readonly bool[] _bits;

        public int Width => _width;
        public int Height => _height;

        public BitGrid(int width, int height)
        {
            _width = width;
            _height = height;
            _bits = new bool[width * height];
        }

        public bool this[Vector2Int position]
        {
            // Row-major lookup: cell (2,1) in a grid of width 4 is _bits[1*4+2] = _bits[6]. An x
            // outside 0..width-1 lands in a neighbouring row, so check Contains first.
            get { return _bits[position.y * _width + position.x]; }
            set { _bits[position.y * _width + position.x] = value; }
        }

        public bool Contains(Vector2Int position)
        {
            return position.x >= 0 && position.y >= 0 && position.x < _width && position.y < _height;
        }

        public void Reset()
        {
            SetAll(false);
        }

        public void SetAll(bool value)
        {
            for (var i = 0; i < _bits.Length; i++)
            {
                _bits[i] = value;
            }
        }
    }
}
