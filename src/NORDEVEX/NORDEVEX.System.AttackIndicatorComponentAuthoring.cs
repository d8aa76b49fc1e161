/*
 * Copies attack-indicator settings from an authoring GameObject into an AttackIndicatorComponent
 * on its converted entity. Each serialized field maps one-to-one to the component field of the
 * same name. All fields except trackingEntity carry a RegisterBinding attribute that ties them to
 * that component field. trackingEntity is a GameObject reference, so DeclareReferencedPrefabs
 * declares it for conversion and Convert resolves it to an entity.
 */
using Unity.Entities;
using System.Collections.Generic;

namespace NORDEVEX
{
    /// <summary>
    /// DisallowMultipleComponent keeps this authoring to one instance per GameObject, so Convert
    /// adds the component once per converted entity.
    /// </summary>
    [UnityEngine.DisallowMultipleComponent]
    public class AttackIndicatorComponentAuthoring : UnityEngine.MonoBehaviour, IConvertGameObjectToEntity, IDeclareReferencedPrefabs
    {
        
        [Unity.Entities.RegisterBindingAttribute(typeof(global::NORDEVEX.AttackIndicatorComponent), "radius")]
        public float radius;
        
        /// <summary>
        /// Each lane of the float2 has its own binding path (size.x and size.y), so the two values
        /// are bound separately rather than as one field.
        /// </summary>
        [Unity.Entities.RegisterBindingAttribute(typeof(global::NORDEVEX.AttackIndicatorComponent), "size.x", true)]
        [Unity.Entities.RegisterBindingAttribute(typeof(global::NORDEVEX.AttackIndicatorComponent), "size.y", true)]
        public Unity.Mathematics.float2 size;
        
        [Unity.Entities.RegisterBindingAttribute(typeof(global::NORDEVEX.AttackIndicatorComponent), "useTrackingEntity")]
        public bool useTrackingEntity;
        
        /// <summary>
        /// This field has no binding attribute because it is an object reference: Convert turns it
        /// into an Entity instead of copying it as a value.
        /// </summary>
        public UnityEngine.GameObject trackingEntity;
        
        [Unity.Entities.RegisterBindingAttribute(typeof(global::NORDEVEX.AttackIndicatorComponent), "fadeInDuration")]
        public float fadeInDuration;
        
        [Unity.Entities.RegisterBindingAttribute(typeof(global::NORDEVEX.AttackIndicatorComponent), "fadeOutDuration")]
        public float fadeOutDuration;
        
        [Unity.Entities.RegisterBindingAttribute(typeof(global::NORDEVEX.AttackIndicatorComponent), "useTargetFrame")]
        public bool useTargetFrame;
        
        [Unity.Entities.RegisterBindingAttribute(typeof(global::NORDEVEX.AttackIndicatorComponent), "targetFrame")]
        public float targetFrame;
        
        [Unity.Entities.RegisterBindingAttribute(typeof(global::NORDEVEX.AttackIndicatorComponent), "targetTrackDuration")]
        public float targetTrackDuration;
        
        [Unity.Entities.RegisterBindingAttribute(typeof(global::NORDEVEX.AttackIndicatorComponent), "targetLockDuration")]
        public float targetLockDuration;
        
        /// <summary>
        /// timer, fadeTimer and clean are copied as authored, so any non-default inspector value
        /// becomes the entity's starting value; nothing here resets them.
        /// </summary>
        [Unity.Entities.RegisterBindingAttribute(typeof(global::NORDEVEX.AttackIndicatorComponent), "timer")]
        public float timer;
        
        [Unity.Entities.RegisterBindingAttribute(typeof(global::NORDEVEX.AttackIndicatorComponent), "fadeTimer")]
        public float fadeTimer;
        
        [Unity.Entities.RegisterBindingAttribute(typeof(global::NORDEVEX.AttackIndicatorComponent), "clean")]
        public bool clean;
        
        [Unity.Entities.RegisterBindingAttribute(typeof(global::NORDEVEX.AttackIndicatorComponent), "indicatorType")]
        public AttackIndicatorComponent.IndicatorType indicatorType;
        
        public void Convert(Unity.Entities.Entity __entity, Unity.Entities.EntityManager __dstManager, GameObjectConversionSystem __conversionSystem)
        {
            // The struct starts from default, so any component field not assigned below stays
            // zero; a field added to the component must also be copied here.
            global::NORDEVEX.AttackIndicatorComponent component = default(global::NORDEVEX.AttackIndicatorComponent);
            component.radius = this.radius;
            component.size = this.size;
            component.useTrackingEntity = this.useTrackingEntity;
            // Looks up the entity the conversion system made for the referenced GameObject; this
            // pairs with the declaration in DeclareReferencedPrefabs below.
            component.trackingEntity = __conversionSystem.GetPrimaryEntity(trackingEntity);
            component.fadeInDuration = this.fadeInDuration;
            component.fadeOutDuration = this.fadeOutDuration;
            component.useTargetFrame = this.useTargetFrame;
            component.targetFrame = this.targetFrame;
            component.targetTrackDuration = this.targetTrackDuration;
            component.targetLockDuration = this.targetLockDuration;
            component.timer = this.timer;
            component.fadeTimer = this.fadeTimer;
            component.clean = this.clean;
            component.indicatorType = this.indicatorType;
            __dstManager.AddComponentData<global::NORDEVEX.AttackIndicatorComponent>(__entity, component);
        }
        
        public void DeclareReferencedPrefabs(List<UnityEngine.GameObject> __referencedPrefabs)
        {
            // Declares trackingEntity as a referenced prefab so that it takes part in conversion
            // and the GetPrimaryEntity call in Convert can resolve it.
            Unity.Entities.Hybrid.Internal.GeneratedAuthoringComponentImplementation.AddReferencedPrefab(__referencedPrefabs, this.trackingEntity);
        }
    }
}
