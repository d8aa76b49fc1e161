using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// The fields under the State comment, and the hidden startingPosition, are runtime state
    /// rather than scene settings.
    /// </summary>
    [DisallowMultipleComponent]
    [GenerateAuthoringComponent]
    public struct ScriptedShotComponent : IComponentData
    {
        public float3 destination;
        public float angle;
        public float force;
        public float rotationSpeed;
        public int animationType;

        //State
        public float gravity;

        public ScriptedShotState state;
        public float passedDuration;
        public float duration;

        /// <summary>
        /// HideInInspector only hides this field in the editor. The field is still serialized and
        /// converted.
        /// </summary>
        [HideInInspector] public float3 startingPosition;
    }
}
