/*
 * Copies boomerang projectile settings from an authoring GameObject into a
 * BoomerangProjectileComponent on its converted entity. During conversion, each of the five fields
 * passes across unchanged.
 */
using Unity.Entities;

namespace NORDEVEX
{
    [UnityEngine.DisallowMultipleComponent]
    public class BoomerangProjectileComponentAuthoring : UnityEngine.MonoBehaviour, IConvertGameObjectToEntity
    {
        
        /// <summary>
        /// direction is copied as-is, without normalization, so its length is whatever the
        /// inspector holds.
        /// </summary>
        [Unity.Entities.RegisterBindingAttribute(typeof(global::NORDEVEX.BoomerangProjectileComponent), "direction.x", true)]
        [Unity.Entities.RegisterBindingAttribute(typeof(global::NORDEVEX.BoomerangProjectileComponent), "direction.y", true)]
        [Unity.Entities.RegisterBindingAttribute(typeof(global::NORDEVEX.BoomerangProjectileComponent), "direction.z", true)]
        public Unity.Mathematics.float3 direction;
        
        [Unity.Entities.RegisterBindingAttribute(typeof(global::NORDEVEX.BoomerangProjectileComponent), "speed")]
        public float speed;
        
        [Unity.Entities.RegisterBindingAttribute(typeof(global::NORDEVEX.BoomerangProjectileComponent), "backwardPhrase")]
        public bool backwardPhrase;
        
        [Unity.Entities.RegisterBindingAttribute(typeof(global::NORDEVEX.BoomerangProjectileComponent), "forwardDuration")]
        public float forwardDuration;
        
        [Unity.Entities.RegisterBindingAttribute(typeof(global::NORDEVEX.BoomerangProjectileComponent), "time")]
        public float time;
        
        public void Convert(Unity.Entities.Entity __entity, Unity.Entities.EntityManager __dstManager, GameObjectConversionSystem __conversionSystem)
        {
            // Starting from default means any component field not assigned here begins at zero.
            // backwardPhrase and time pass their authored values through as the starting state.
            global::NORDEVEX.BoomerangProjectileComponent component = default(global::NORDEVEX.BoomerangProjectileComponent);
            component.direction = this.direction;
            component.speed = this.speed;
            component.backwardPhrase = this.backwardPhrase;
            component.forwardDuration = this.forwardDuration;
            component.time = this.time;
            __dstManager.AddComponentData<global::NORDEVEX.BoomerangProjectileComponent>(__entity, component);
        }
    }
}
