/*
 * Serializable anchor settings: a VectorStream3 position, a Vector2 XZ scale and a Vector3 offset.
 */
using System;
using UnityEngine;

namespace NORDEVEX
{
    [Serializable]
    public struct FinalBossSwordAttack4AnchorData
    {
        public VectorStream3 anchorPosition;
        public Vector2       scaleXZ;
        public Vector3       offsetPosition;
    }
}
