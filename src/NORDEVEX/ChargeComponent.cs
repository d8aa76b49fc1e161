/*
 * Charge state for a unit: its pattern, behaviour and line id, source, target and direction, a
 * delay, the current rotation, and distances. It also holds packed float4 parameters and a bool
 * pair, plus a state int and timer for stepping through the charge.
 */
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary> Spawned by ATTACK entity only</summary>
    public struct ChargeComponent : IComponentData
    {
        public UnitChargePattern    chargePattern;
        public UnitChargeBehaviour  chargeBehaviour;
        public ChargeLineID chargeLineID;

        public float3               chargeSourcePosition;
        public float3               chargeTarget;
        public float3               chargeDirection;

        public float delay;

        /// <summary>
        /// This is the Unity.Mathematics quaternion, not UnityEngine.Quaternion; UnityEngine is
        /// imported here only for the Tooltip attribute.
        /// </summary>
        public quaternion           currentQuaternion;

        [Tooltip("Use For Enemy Spring Action : \nchargeDistance.x = Max distance charge forward \nchargeDistance.y = Max distance charge backward")]
        public float2               chargeDistance;
        public float contractDistance;

        public float4               parameters; // For Toran's skill, that is speed, range, minSize, maxSize.
        public float4               additionalParameters; // For Toran's skill

        public bool                 boolParameter;
        public bool                 isPredictHero;

        /// <summary>
        /// A plain int, so the meaning of each state number lives in the code that advances it.
        /// </summary>
        public int                  state;
        public float                timer;
    }
}
