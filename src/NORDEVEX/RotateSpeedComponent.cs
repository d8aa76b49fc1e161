/*
 * Rotation data: a speed, current and duration timing values, and the start and end quaternions.
 */
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;

namespace NORDEVEX
{
    [GenerateAuthoringComponent]
    public struct RotateSpeedComponent : IComponentData
    {
        public float speed;

        public float current;

        public float duration;

        public quaternion rotEnd;
        public quaternion rotStart;
    }
}
