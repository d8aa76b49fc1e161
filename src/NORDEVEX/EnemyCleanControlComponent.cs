/*
 * Clean-up motion state: initialisation and delay flags with a timer, translation and rotation
 * frame counters, a start rotation, and float3 modifiers for each.
 */
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;

namespace NORDEVEX
{
    public struct EnemyCleanControlComponent : IComponentData
    {
        public bool initialized;
        public bool delayedActive;
        public float delayTimer;

        public float frame;
        public float frameRot;
        public quaternion startRotation;

        public float3 transModifiers;
        public float3 rotModifiers;
    }
}
