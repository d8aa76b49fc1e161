/*
 * Lifetime data: remaining and total lifetime, a prop to spawn, commands for the end and for near
 * expiry, and start time and scale. It also holds keep-alive, a clean type with override flags,
 * and an optional colour.
 */
using Unity.Entities;
using Unity.Mathematics;

namespace NORDEVEX
{
    public struct LifeTimeComponent : IComponentData
    {
        public float                    lifetime;
        public float                    totalLifetime;
        public bool                     birthAtDead;
        public EntityPropID             birthPropID;
        /// <summary>
        /// commandType and commandNearLifeTimeExpire share AfterLifetimeCommandType: one for the
        /// end of life, one for near expiry.
        /// </summary>
        public AfterLifetimeCommandType commandType;
        public EnemyID                  enemyID;
        public AfterLifetimeCommandType commandNearLifeTimeExpire;
        public float                    startTime;
        public float                    scale;
        public bool                     keepAlive;
        public CleanType                cleanType;

        public bool                     useDifferentClean;
        public bool                     forceClean;

        public bool                     changeColor;
        public float4                   color;
    }
}
