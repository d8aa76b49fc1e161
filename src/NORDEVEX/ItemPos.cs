/*
 * Grid position, Dir and count; the struct lacks Serializable, so Unity will not serialize it.
 */
using UnityEngine;

namespace NORDEVEX
{
    public struct ItemPos
    {
        public Vector2Int  pos;
        public Dir         dir;
        public int         count;
    }
}
