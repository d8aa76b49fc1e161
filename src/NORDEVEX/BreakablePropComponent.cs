/*
 * Per-entity data for a breakable prop: state flags, dust-spawn interval and timer, hit points,
 * flash and invulnerability timers, grid coordinate, and the origin and strength of the force
 * applied to it.
 */
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;


namespace NORDEVEX
{
    /// <summary>
    /// One entry per authored object; BreakablePropComponentAuthoring exposes these fields in the
    /// editor.
    /// </summary>
    public struct BreakablePropComponent : IComponentData
    {
        public bool isChest;
        public bool isBreakableEntity;
        public bool isBroken;
        public bool isCleared;
        public bool isBreakProp;
        public bool canDistortion;

        public bool isGround; // 파괴가 불가능한 오브젝트


        //Spwan Dust
        public bool canSpawnDust;
        public float intervalTimeSpawnDust;
        public float timer;

        public bool canAffectEffect;

        public EntityPropID breakPropID;
        public BreakableEntityType type;
        public float hp;
        public float flashTime;
        public float invulnerableTimer;

        //ForceVector
        public float force;
        public float3 forceOrigin;

        public int2 coordinate;

        public float4 parameters;

        /// <summary>
        /// True only when the prop is not broken, not a break prop and not ground; if any of these
        /// flags is set, it cannot be attacked.
        /// </summary>
        public bool CanCastAttack => !isBroken && !isBreakProp && !isGround;
    }
}
