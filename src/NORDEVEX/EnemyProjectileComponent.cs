/*
 * Full state for an enemy projectile in one component. Beyond motion and damage, it groups homing
 * settings and a Bezier path (t, a start, two inner points and a target). It also holds a
 * radius-over-time curve, bound handling, sync with a host entity, and props spawned at birth or
 * on hitting the ground. AttackInfo embeds this struct by value, so adding fields here grows every
 * AttackInfo and every ComboAttackInfo blob element.
 */
using Unity.Entities;
using Unity.Mathematics;

namespace NORDEVEX
{
    /// <summary> Spawned by ATTACK entity only</summary>
    public struct EnemyProjectileComponent : IComponentData
    {
        public int                          id;
        public bool                         discard;
        public float                        delay;
        public bool                         destroy;
        public bool                         oneShot;
        public float3                       direction;
        public float                        speed;
        public float                        radius;
        public float                        damage;
        public bool                         destroyOnHit;
        public bool                         notCleanByDist;
        public bool                         checkHeight;
        public float                        height;
        public EntityPropID                 birthPropID;
        public EntityPropID                 birthPropIDWhenHitGround;
        public float                        birthPropDamage;
        public DebuffID                     debuffID;

        public bool                         homing;
        public float                        delayHoming;

        public bool                         homingInitialized;
        public float                        homingDistance;
        public float3                       homingSourcePosition;
        /// <summary>
        /// homingStrength is a float2 and homingParameter is a float4; this struct does not label
        /// their components.
        /// </summary>
        public float2                       homingStrength;
        public bool                         isPredictHeroMove;
        public float4                       homingParameter;

        /// <summary>
        /// t plus startPosition, p2, p3 and targetPosition matches the four points of a cubic
        /// Bezier with t from 0 to 1. At t = 0.5, the point is 0.125 of the start plus 0.375 of p2,
        /// plus 0.375 of p3 plus 0.125 of the target.
        /// </summary>
        public bool                         bezier;
        public float                        t;
        public float3                       startPosition;
        public float3                       p2;
        public float3                       p3;
        public float3                       targetPosition;
        
        public DamageShape                  damageShape;

        public bool                         isCollided;

        public bool                         controlRotate;

        /// <summary>
        /// Capitalised, unlike its neighbours. radiusParameter is a float4 whose components are not
        /// labelled here.
        /// </summary>
        public bool                         RadiusOverTime;
        public float4                       radiusParameter;      

        public bool                         clampProjectileInBound;
        public bool                         discardOnHitBound;

        public bool                         isStopOnTargetPosition;

        public float                        totalFlyTime;

        public bool                         isSyncWithHost;
        /// <summary>
        /// Entity.Null when zero-initialised; the host can be destroyed before this projectile
        /// while the handle remains.
        /// </summary>
        public Entity                       hostEntity;
        public float                        hitTimer;

        public bool                         followCurve;
        public float                        damageAngle;
    }
}
