/*
 * Copies curved-projectile settings from an authoring GameObject into a CurvedProjectileComponent
 * on its converted entity. Convert copies each of the eight serialized fields unchanged into a
 * default-initialized struct and adds it with AddComponentData.
 */
using Unity.Entities;
using System;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Burst;

namespace NORDEVEX
{
    [UnityEngine.DisallowMultipleComponent]
    public class CurvedProjectileComponentAuthoring : UnityEngine.MonoBehaviour, IConvertGameObjectToEntity
    {
        
        [Unity.Entities.RegisterBindingAttribute(typeof(global::NORDEVEX.CurvedProjectileComponent), "speed")]
        public float speed;
        
        [Unity.Entities.RegisterBindingAttribute(typeof(global::NORDEVEX.CurvedProjectileComponent), "area")]
        public float area;
        
        /// <summary>
        /// t is copied as authored, so the entity starts with whatever value the inspector holds
        /// instead of zero.
        /// </summary>
        [Unity.Entities.RegisterBindingAttribute(typeof(global::NORDEVEX.CurvedProjectileComponent), "t")]
        public float t;
        
        /// <summary>
        /// rotation is a single float here and is bound as one value, unlike the quaternion
        /// rotation fields used by the attractor and charge components.
        /// </summary>
        [Unity.Entities.RegisterBindingAttribute(typeof(global::NORDEVEX.CurvedProjectileComponent), "rotation")]
        public float rotation;
        
        /// <summary>
        /// direction is copied as entered, with no normalization, and each lane has its own binding
        /// path.
        /// </summary>
        [Unity.Entities.RegisterBindingAttribute(typeof(global::NORDEVEX.CurvedProjectileComponent), "direction.x", true)]
        [Unity.Entities.RegisterBindingAttribute(typeof(global::NORDEVEX.CurvedProjectileComponent), "direction.y", true)]
        [Unity.Entities.RegisterBindingAttribute(typeof(global::NORDEVEX.CurvedProjectileComponent), "direction.z", true)]
        public Unity.Mathematics.float3 direction;
        
        [Unity.Entities.RegisterBindingAttribute(typeof(global::NORDEVEX.CurvedProjectileComponent), "side")]
        public float side;
        
        [Unity.Entities.RegisterBindingAttribute(typeof(global::NORDEVEX.CurvedProjectileComponent), "curvedPattern")]
        public CurvedPattern curvedPattern;
        
        /// <summary>
        /// startPos is an authored value, not taken from the GameObject's transform; Convert copies
        /// it exactly as entered.
        /// </summary>
        [Unity.Entities.RegisterBindingAttribute(typeof(global::NORDEVEX.CurvedProjectileComponent), "startPos.z", true)]
        [Unity.Entities.RegisterBindingAttribute(typeof(global::NORDEVEX.CurvedProjectileComponent), "startPos.x", true)]
        [Unity.Entities.RegisterBindingAttribute(typeof(global::NORDEVEX.CurvedProjectileComponent), "startPos.y", true)]
        public Unity.Mathematics.float3 startPos;
        
        public void Convert(Unity.Entities.Entity __entity, Unity.Entities.EntityManager __dstManager, GameObjectConversionSystem __conversionSystem)
        {
            // Starting from default leaves any unassigned component field at zero. New fields on
            // CurvedProjectileComponent must be copied here too.
            global::NORDEVEX.CurvedProjectileComponent component = default(global::NORDEVEX.CurvedProjectileComponent);
            component.speed = this.speed;
            component.area = this.area;
            component.t = this.t;
            component.rotation = this.rotation;
            component.direction = this.direction;
            component.side = this.side;
            component.curvedPattern = this.curvedPattern;
            component.startPos = this.startPos;
            __dstManager.AddComponentData<global::NORDEVEX.CurvedProjectileComponent>(__entity, component);
        }
    }
}
