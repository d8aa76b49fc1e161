/*
 * Copies breakable-prop settings from an authoring GameObject into a BreakablePropComponent on its
 * converted entity. Convert fills a default struct field by field from the matching serialized
 * fields and adds it once with AddComponentData. No value is checked or derived. Flags, hp,
 * several timers, a force with its origin, an int2 coordinate and a float4 parameter block all
 * pass through unchanged. The RegisterBinding attributes bind each field, or each vector lane, to
 * the component field of the same name.
 */
using System;
using Unity.Entities;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Burst;

namespace NORDEVEX
{
    [UnityEngine.DisallowMultipleComponent]
    public class BreakablePropComponentAuthoring : UnityEngine.MonoBehaviour, IConvertGameObjectToEntity
    {
        
        [Unity.Entities.RegisterBindingAttribute(typeof(global::NORDEVEX.BreakablePropComponent), "isChest")]
        public bool isChest;
        
        [Unity.Entities.RegisterBindingAttribute(typeof(global::NORDEVEX.BreakablePropComponent), "isBreakableEntity")]
        public bool isBreakableEntity;
        
        /// <summary>
        /// isBroken and isCleared are copied as authored, so a prefab saved with either set yields
        /// an entity that starts with that flag already true.
        /// </summary>
        [Unity.Entities.RegisterBindingAttribute(typeof(global::NORDEVEX.BreakablePropComponent), "isBroken")]
        public bool isBroken;
        
        [Unity.Entities.RegisterBindingAttribute(typeof(global::NORDEVEX.BreakablePropComponent), "isCleared")]
        public bool isCleared;
        
        [Unity.Entities.RegisterBindingAttribute(typeof(global::NORDEVEX.BreakablePropComponent), "isBreakProp")]
        public bool isBreakProp;
        
        [Unity.Entities.RegisterBindingAttribute(typeof(global::NORDEVEX.BreakablePropComponent), "canDistortion")]
        public bool canDistortion;
        
        [Unity.Entities.RegisterBindingAttribute(typeof(global::NORDEVEX.BreakablePropComponent), "isGround")]
        public bool isGround;
        
        [Unity.Entities.RegisterBindingAttribute(typeof(global::NORDEVEX.BreakablePropComponent), "canSpawnDust")]
        public bool canSpawnDust;
        
        [Unity.Entities.RegisterBindingAttribute(typeof(global::NORDEVEX.BreakablePropComponent), "intervalTimeSpawnDust")]
        public float intervalTimeSpawnDust;
        
        /// <summary>
        /// timer, flashTime and invulnerableTimer likewise pass their authored values straight
        /// through as starting values; nothing in Convert resets them.
        /// </summary>
        [Unity.Entities.RegisterBindingAttribute(typeof(global::NORDEVEX.BreakablePropComponent), "timer")]
        public float timer;
        
        [Unity.Entities.RegisterBindingAttribute(typeof(global::NORDEVEX.BreakablePropComponent), "canAffectEffect")]
        public bool canAffectEffect;
        
        /// <summary>
        /// breakPropID and type hold their types' default values when left unset on a newly added
        /// component, and that default is what the entity receives.
        /// </summary>
        [Unity.Entities.RegisterBindingAttribute(typeof(global::NORDEVEX.BreakablePropComponent), "breakPropID")]
        public EntityPropID breakPropID;
        
        [Unity.Entities.RegisterBindingAttribute(typeof(global::NORDEVEX.BreakablePropComponent), "type")]
        public BreakableEntityType type;
        
        /// <summary>
        /// hp is not validated: zero or negative inspector values are copied unchanged.
        /// </summary>
        [Unity.Entities.RegisterBindingAttribute(typeof(global::NORDEVEX.BreakablePropComponent), "hp")]
        public float hp;
        
        [Unity.Entities.RegisterBindingAttribute(typeof(global::NORDEVEX.BreakablePropComponent), "flashTime")]
        public float flashTime;
        
        [Unity.Entities.RegisterBindingAttribute(typeof(global::NORDEVEX.BreakablePropComponent), "invulnerableTimer")]
        public float invulnerableTimer;
        
        [Unity.Entities.RegisterBindingAttribute(typeof(global::NORDEVEX.BreakablePropComponent), "force")]
        public float force;
        
        [Unity.Entities.RegisterBindingAttribute(typeof(global::NORDEVEX.BreakablePropComponent), "forceOrigin.x", true)]
        [Unity.Entities.RegisterBindingAttribute(typeof(global::NORDEVEX.BreakablePropComponent), "forceOrigin.y", true)]
        [Unity.Entities.RegisterBindingAttribute(typeof(global::NORDEVEX.BreakablePropComponent), "forceOrigin.z", true)]
        public Unity.Mathematics.float3 forceOrigin;
        
        /// <summary>
        /// The int2 has only x and y lanes, and each is bound separately.
        /// </summary>
        [Unity.Entities.RegisterBindingAttribute(typeof(global::NORDEVEX.BreakablePropComponent), "coordinate.x", true)]
        [Unity.Entities.RegisterBindingAttribute(typeof(global::NORDEVEX.BreakablePropComponent), "coordinate.y", true)]
        public Unity.Mathematics.int2 coordinate;
        
        /// <summary>
        /// All four lanes of parameters are bound individually, so each can be targeted on its own.
        /// </summary>
        [Unity.Entities.RegisterBindingAttribute(typeof(global::NORDEVEX.BreakablePropComponent), "parameters.x", true)]
        [Unity.Entities.RegisterBindingAttribute(typeof(global::NORDEVEX.BreakablePropComponent), "parameters.y", true)]
        [Unity.Entities.RegisterBindingAttribute(typeof(global::NORDEVEX.BreakablePropComponent), "parameters.z", true)]
        [Unity.Entities.RegisterBindingAttribute(typeof(global::NORDEVEX.BreakablePropComponent), "parameters.w", true)]
        public Unity.Mathematics.float4 parameters;
        
        public void Convert(Unity.Entities.Entity __entity, Unity.Entities.EntityManager __dstManager, GameObjectConversionSystem __conversionSystem)
        {
            // Because the struct starts at default, any component field not assigned below stays
            // zero. A field added to the component must also be copied here.
            global::NORDEVEX.BreakablePropComponent component = default(global::NORDEVEX.BreakablePropComponent);
            component.isChest = this.isChest;
            component.isBreakableEntity = this.isBreakableEntity;
            component.isBroken = this.isBroken;
            component.isCleared = this.isCleared;
            component.isBreakProp = this.isBreakProp;
            component.canDistortion = this.canDistortion;
            component.isGround = this.isGround;
            component.canSpawnDust = this.canSpawnDust;
            component.intervalTimeSpawnDust = this.intervalTimeSpawnDust;
            component.timer = this.timer;
            component.canAffectEffect = this.canAffectEffect;
            component.breakPropID = this.breakPropID;
            component.type = this.type;
            component.hp = this.hp;
            component.flashTime = this.flashTime;
            component.invulnerableTimer = this.invulnerableTimer;
            component.force = this.force;
            component.forceOrigin = this.forceOrigin;
            component.coordinate = this.coordinate;
            component.parameters = this.parameters;
            // Adds the filled struct to the entity the conversion system created for this
            // GameObject.
            __dstManager.AddComponentData<global::NORDEVEX.BreakablePropComponent>(__entity, component);
        }
    }
}
