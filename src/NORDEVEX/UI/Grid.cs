using System;
using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX.UI
{
    /// <summary>
    /// A width by height array of cells addressed by Vector2Int, x from 0 to Width - 1 and y from
    /// 0 to Height - 1.
    /// </summary>
    public class Grid<T>
    {
        private readonly int _width;
        private readonly int _height;
        private readonly T[,] _cells;

        public int Width => _width;
        public int Height => _height;

        public Grid(int width, int height)
        {
            _width = width;
            _height = height;
            _cells = new T[width, height];
        }

        public Grid(int width, int height, Func<Grid<T>, int, int, T> createCell) : this(width, height)
        {
            foreach (var cell in AllCells())
            {
                _cells[cell.x, cell.y] = createCell(this, cell.x, cell.y);
            }
        }

        public T this[Vector2Int position]
        {
            get { return _cells[position.x, position.y]; }
            set { _cells[position.x, position.y] = value; }
        }

        public T this[int x, int y]
        {
            get { return _cells[x, y]; }
            set { _cells[x, y] = value; }
        }

        public bool Contains(Vector2Int position)
        {
            return position.x >= 0 && position.y >= 0 && position.x < _width && position.y < _height;
        }

        // Row by row from y = 0, each row from x = 0.
        public IEnumerable<Vector2Int> AllCells()
        {
            for (var y = 0; y < _height; y++)
            {
                for (var x = 0; x < _width; x++)
                {
                    yield return new Vector2Int(x, y);
                }
            }
        }

        public IEnumerable<Vector2Int> AllCellsWhere(Func<T, bool> predicate)
        {
            foreach (var cell in AllCells())
            {
                if (predicate(_cells[cell.x, cell.y]))
                {
                    yield return cell;
                }
            }
        }

        // Copies every cell of source to (x + offsetX, y + offsetY); cells that land outside
        // this grid are dropped.
        public void Copy(Grid<T> source, int offsetX, int offsetY)
        {
            foreach (var cell in source.AllCells())
            {
                var target = new Vector2Int(cell.x + offsetX, cell.y + offsetY);
                if (Contains(target))
                {
                    this[target] = source[cell];
                }
            }
        }
    }
}
