using Unity.Entities;
using Unity.Mathematics;
using static NORDEVEX.ProjectileOrbitType;

namespace NORDEVEX
{
    /// <summary>
    /// Player projectile movement, bounce, cleanup and homing settings.
    /// </summary>
    [GenerateAuthoringComponent]
    public struct ProjectileComponent : IComponentData
    {
        /// <summary>
        /// Chooses the motion model; the orbit fields below are read only by curved orbits.
        /// </summary>
        public ProjectileOrbitType          projectileOrbitType;
        public ImpactType                   impactType;

        public float3                       direction;
        public float                        speed;

        /// <summary>
        /// Added to speed over time.
        /// </summary>
        public float                        speedIncreaseOverTime;
        /// <summary>
        /// Set to freeze movement, for example during freeze time.
        /// </summary>
        public bool                         lockMovement; // Use for adjusting freeze time
        public bool                         lockAtGroundLevel;
        public bool                         lockAtGroundLevelHandle;
        
        public bool                         changeDirOnImpact;
        /// <summary>
        /// Read only when changeDirOnImpact is set.
        /// </summary>
        public float                        reflectAngle;
        /// <summary>
        /// Bounces left; each bounce reduces damage by bounceDamageReduction.
        /// </summary>
        public int                          bounces;
        public bool                         bouncing;
        public float                        bounceDamageReduction;

        public bool                         destroyManual;
        public bool                         changeCleanDistance;
        /// <summary>
        /// Read only when changeCleanDistance is set.
        /// </summary>
        public float                        cleanDistance;
        public ProjectileCleanMode          cleanMode;
        public ProjectileParticleKeepTrail  particleKeepTrail;

        // Projectile Orbit
        public float                        t; // T value
        /// <summary>
        /// Bezier control points, from startPosition through p2 and p3 to targetPosition, read with
        /// t.
        /// </summary>
        public float3                       startPosition;
        public float3                       p2;
        public float3                       p3;
        public float3                       targetPosition;

        public quaternion                   offsetRotate;

        public bool                         orientAlongCurve;
        
        public bool                         forceCleanDislocating;

        public float                        maxDistance;

        /// <summary>
        /// Duration of the appear ease.
        /// </summary>
        public float                        tweenTime;
        public InterporlationEases          appearEase;
        public bool                         vibrate;
        
        public bool                         homing;
        /// <summary>
        /// Seconds before homing starts.
        /// </summary>
        public float                        delayHoming;
        public Entity                       targetEntity;
        /// <summary>
        /// Turn rate toward targetEntity; previousHomingDirection smooths the turn.
        /// </summary>
        public float                        speedHomingRotate;
        public float3                       previousHomingDirection;
}

    /// <summary>
    /// Straight is 0, so a zeroed component moves straight.
    /// </summary>
    public enum ProjectileOrbitType : int
    {
        Straight = 0,
        Curve,
        Return,
        Circlic,
        Physics
    }

    /// <summary>
    /// Named trail variants chosen when the cleanup mode keeps the trail.
    /// </summary>
    public enum ProjectileParticleKeepTrail : int
    {
        Normal = 0,
        CrossbowTornado,
        Throwing,
        IceCrossbow,
        Flail
    }

    /// <summary>
    /// Immediately is 0, so a zeroed component is removed at once.
    /// </summary>
    public enum ProjectileCleanMode : byte
    {
        Immediately = 0,
        ParticleSystem,
        InvokeEvent,
        ParticleSystemKeepTrail
    }
}
