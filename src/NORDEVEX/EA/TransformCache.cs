/*
 * Serializable snapshot of a position, rotation and scale, each named initial.
 */
using UnityEngine;

namespace NORDEVEX.EA
{
    [System.Serializable]
    public struct TransformCache
    {
        public Vector3 initialPosition;
        public Quaternion initialRotation;
        public Vector3 initialScale;
    }
}
