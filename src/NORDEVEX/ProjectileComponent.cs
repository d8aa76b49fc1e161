/*
 * Per-projectile data for Unity's entity component system, kept in one struct so a projectile
 * entity carries both its settings and its progress. It holds the flight shape, impact and cleanup
 * modes, the curve control points, tween settings and homing state. [GenerateAuthoringComponent]
 * lets designers set these values in the editor and have them baked onto the entity. The enums
 * below name the flight shapes, the trail-keeping variants and the cleanup modes. Some enum
 * members are aliases that share a value with another member, so they compare equal to it.
 */
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using UnityEngine;
using static NORDEVEX.ProjectileOrbitType;

namespace NORDEVEX
{
    [GenerateAuthoringComponent]
    public struct ProjectileComponent : IComponentData
    {
        #region General Settings

        public ProjectileOrbitType projectileOrbitType;
        public ImpactType impactType;

        [VariantFirstSelect]
        public float3 direction;
        public float speed;
        public float speedIncreaseOverTime;
        public bool lockMovement; // Use for adjusting freeze time
        public bool lockAtGroundLevel;
        public bool lockAtGroundLevelHandle;
        public bool changeDirOnImpact;
        public float reflectAngle;
        public int bounces;
        public bool bouncing;
        public float bounceDamageReduction;
        public bool destroyManual;
        public bool changeCleanDistance;
        public float cleanDistance;
        public ProjectileCleanMode cleanMode;
        public ProjectileParticleKeepTrail particleKeepTrail;

        #endregion



        #region Curve Settings

        public float t; // T value

        [VariantFirstSelect]
        public float3 startPosition;
        public float3 p2, p3;
        [VariantFirstSelect]
        public float3 targetPosition;
        public quaternion offsetRotate;
        public bool orientAlongCurve;
        public bool forceCleanDislocating;
        public float maxDistance;

        #endregion



        #region Tweening Settings

        public float tweenTime;
        public InterporlationEases appearEase;
        public bool vibrate;

        #endregion



        #region Homing Settings

        public bool homing;
        public float delayHoming;
        /// <summary>
        /// This is an Entity handle, not a position, and it defaults to Entity.Null when no target
        /// has been assigned.
        /// </summary>
        public Entity targetEntity;
        public float speedHomingRotate;
        public float3 previousHomingDirection;

        #endregion
    }

    /// <summary>
    /// Line has the same value as Straight, and Arc has the same value as Physics, so a switch
    /// cannot list an alias and its target as separate cases.
    /// </summary>
    public enum ProjectileOrbitType : int
    {
        Straight = 0,
        Curve,
        Return,
        Circlic,
        Physics,
        FollowCurveOrbit,
        Bezier,
        None,
        CurveTypeOrientTowardDirection,
        TRIDENT,
        Line = Straight,
        // A thrown flask's arc: the physics flight that reports its ground hit.
        Arc = Physics
    }

    public enum ProjectileParticleKeepTrail : int
    {
        Normal = 0,
        CrossbowTornado,
        Throwing,
        IceCrossbow,
        Flail,
        Arrow,
        WhenDestroyOnWallTouch,
        ENABLE,
        DISABLE,
        KeepTrailOptimized_2,
        RandomSinOptimized_2
    }

    /// <summary>
    /// The enum is backed by a byte to keep the component small. EXPLOSION and CallbackOverOutRange
    /// both equal InvokeEvent, so a check for any one of the three matches all three.
    /// </summary>
    public enum ProjectileCleanMode : byte
    {
        Immediately = 0,
        ParticleSystem,
        InvokeEvent,
        ParticleSystemKeepTrail,
        Destroy,
        DestroyOnWallTouch,
        Clear,
        Distance,
        // Explode at the end of range: the clean-distance event the explosion behaviours listen to.
        EXPLOSION = InvokeEvent,
        CallbackOverOutRange = InvokeEvent
    }
}
