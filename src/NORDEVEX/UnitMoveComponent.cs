using Unity.Entities;
using Unity.Mathematics;

namespace NORDEVEX
{
    public struct UnitMoveComponent : IComponentData
    {
        //generic info
        public EnemyID enemyID;

        public float3 avoidanceDirection;
        public float avoidanceSpeed;
        public float avoidanceDistance;

        //knockback
        public float3 knockbackDirection;
        //how hard unit is been knocked around
        public bool isErraticMovement;
        /// <summary>
        /// Used only while isErraticMovement is set.
        /// </summary>
        public float3 erraticDirection;

        public float knockbackForce;
        //how fast does unit recover after stop been hit, 
        public float knockbackDamping;
        //this is for single-hit type threats that doesnt continuously hit unit
        public bool isKnockbackResist;
        //figthing stance
        public bool isStationary;
        /// <summary>
        /// Keeps the facing fixed while movement forces still apply.
        /// </summary>
        public bool lockRotation;

        //charges into random direction
        public float chargingForce;

        //additional force on top of avoidance and knockback
        public float pushingForce;

        public bool pushed;
        public bool collide;

        //die
        public bool die;

        //invulnerable, where other enemies can still fine the unit. + is fully penetrable
        public bool invulnerable;
        /// <summary>
        /// Differs from invulnerable: this flag keeps the unit from being selected as a target at
        /// all.
        /// </summary>
        public bool untargetable;

        //undying - ignore die, and unvlunerable and always fight with hiro
        public bool keepAlive;

        //unit handle its own lifetime    
        public float age;
        public bool hasLifetime;
        /// <summary>
        /// Read only when hasLifetime is set; age counts up toward it.
        /// </summary>
        public float lifetime; // spent life fixed time

        //suicide charge towards player
        public float3 chargeDirection;
        public bool charging;
        public bool chargingNoise;
        public bool chargeSystem;
        /// <summary>
        /// When set, movement is limited by the clampZ and clampRange of the vector-field blocks.
        /// </summary>
        public bool vectorFieldClamping;
        public bool collideVectorField;
        public float hitDistance;
        public float hitTimer;

        /// <summary>
        /// Scales the wait before the next hit that hitTimer counts.
        /// </summary>
        public float nextHitIntervalMod;

        //enemies state
        public bool isBoss;
        public bool isLevelBoss;
        public bool isElite;
        public bool eliteMoveSystem;
        public bool isMarked;

        //Continious area of effects
        public float3 suckForceOrigin;
        public float suckForce;

        /// <summary>
        /// speedMod and levelSpeedMod are separate factors, so a level-wide change keeps the unit's
        /// own modifier intact.
        /// </summary>
        public float speedMod;
        public float levelSpeedMod;

        //Reward buff (Affixes)
        public bool isBuffType;
        public bool buffHealth;
        public bool buffSpeed;
        public bool buffDamage;
        public bool cold;
    }
}
