/*
 * Describes a shaped region with a center, size and vector, plus owner IDs, optional Z clamping to
 * a range and a dynamic-turn flag.
 */
using Unity.Mathematics;
using UnityEngine;

namespace NORDEVEX
{
    public struct VectorBlock
    {
        public int ownerId;

        public Vector2Int ownerVectorID;

        public BlockShape shape;
        public float3 center;

        public float3 size;
        public float3 vector;

        public bool clampZ;

        public float2 clampRange;

        public bool dynamicTurnVector;
    }
}
