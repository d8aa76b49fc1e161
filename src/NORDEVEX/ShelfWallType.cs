/*
 * Two shelf wall kinds: Long 0, the default, and Short 1.
 */
using System;

namespace NORDEVEX
{
    [Serializable]
    public enum ShelfWallType
    {
        Long,
        Short
    }

}
