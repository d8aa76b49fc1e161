/*
 * Shelf kinds with spaced values 0, 1, 20 and 100; None is the default.
 */
using System;

namespace NORDEVEX
{
    [Serializable]
    public enum ShelfType
    {
        None = 0,
        Shelf1 = 1,
        UniqueShelf = 20,
        Wall = 100
    }
}
