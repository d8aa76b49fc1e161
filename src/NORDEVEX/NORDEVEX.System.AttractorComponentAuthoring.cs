/*
 * Copies attractor settings from an authoring GameObject into an AttractorComponent on its
 * converted entity. Convert fills a default struct by assigning each serialized field to the
 * same-named component field, then attaches it with AddComponentData. Nothing is computed or
 * validated along the way. The RegisterBinding attributes tie each authoring field, or each lane
 * of a vector field, to its component field path.
 */
using Unity.Entities;

namespace NORDEVEX
{
    /// <summary>
    /// With DisallowMultipleComponent, only one of these can sit on a GameObject, so the entity
    /// receives a single AttractorComponent from it.
    /// </summary>
    [UnityEngine.DisallowMultipleComponent]
    public class AttractorComponentAuthoring : UnityEngine.MonoBehaviour, IConvertGameObjectToEntity
    {
        
        [Unity.Entities.RegisterBindingAttribute(typeof(global::NORDEVEX.AttractorComponent), "attractorType")]
        public global::NORDEVEX.AttractorType attractorType;
        
        [Unity.Entities.RegisterBindingAttribute(typeof(global::NORDEVEX.AttractorComponent), "appearAnimationType")]
        public global::NORDEVEX.StreamAnimationType appearAnimationType;
        
        [Unity.Entities.RegisterBindingAttribute(typeof(global::NORDEVEX.AttractorComponent), "idleAnimationType")]
        public global::NORDEVEX.StreamAnimationType idleAnimationType;
        
        [Unity.Entities.RegisterBindingAttribute(typeof(global::NORDEVEX.AttractorComponent), "subID")]
        public int subID;
        
        [Unity.Entities.RegisterBindingAttribute(typeof(global::NORDEVEX.AttractorComponent), "attracted")]
        public bool attracted;
        
        [Unity.Entities.RegisterBindingAttribute(typeof(global::NORDEVEX.AttractorComponent), "attractDistance")]
        public float attractDistance;
        
        [Unity.Entities.RegisterBindingAttribute(typeof(global::NORDEVEX.AttractorComponent), "useComponentDistance")]
        public bool useComponentDistance;
        
        [Unity.Entities.RegisterBindingAttribute(typeof(global::NORDEVEX.AttractorComponent), "speed")]
        public float speed;
        
        [Unity.Entities.RegisterBindingAttribute(typeof(global::NORDEVEX.AttractorComponent), "bonus")]
        public float bonus;
        
        /// <summary>
        /// The three lanes are bound separately. Each attribute names its own lane path, so listing
        /// them z first does not change the mapping.
        /// </summary>
        [Unity.Entities.RegisterBindingAttribute(typeof(global::NORDEVEX.AttractorComponent), "origin.z", true)]
        [Unity.Entities.RegisterBindingAttribute(typeof(global::NORDEVEX.AttractorComponent), "origin.y", true)]
        [Unity.Entities.RegisterBindingAttribute(typeof(global::NORDEVEX.AttractorComponent), "origin.x", true)]
        public Unity.Mathematics.float3 origin;
        
        /// <summary>
        /// The quaternion is bound as one path, not per lane. On a freshly added component it holds
        /// the all-zero quaternion (0,0,0,0), not identity, until it is set in the inspector.
        /// </summary>
        [Unity.Entities.RegisterBindingAttribute(typeof(global::NORDEVEX.AttractorComponent), "rotation")]
        public Unity.Mathematics.quaternion rotation;
        
        /// <summary>
        /// streamId is a short, so only values from -32768 to 32767 can be authored and copied.
        /// </summary>
        [Unity.Entities.RegisterBindingAttribute(typeof(global::NORDEVEX.AttractorComponent), "streamId")]
        public short streamId;
        
        /// <summary>
        /// Like origin, the three animationParams lanes and the three additionParameters lanes
        /// below each get their own binding path.
        /// </summary>
        [Unity.Entities.RegisterBindingAttribute(typeof(global::NORDEVEX.AttractorComponent), "animationParams.y", true)]
        [Unity.Entities.RegisterBindingAttribute(typeof(global::NORDEVEX.AttractorComponent), "animationParams.z", true)]
        [Unity.Entities.RegisterBindingAttribute(typeof(global::NORDEVEX.AttractorComponent), "animationParams.x", true)]
        public Unity.Mathematics.float3 animationParams;
        
        [Unity.Entities.RegisterBindingAttribute(typeof(global::NORDEVEX.AttractorComponent), "displayFrame")]
        public float displayFrame;
        
        [Unity.Entities.RegisterBindingAttribute(typeof(global::NORDEVEX.AttractorComponent), "attractAnimation")]
        public bool attractAnimation;
        
        [Unity.Entities.RegisterBindingAttribute(typeof(global::NORDEVEX.AttractorComponent), "targetScale")]
        public float targetScale;
        
        [Unity.Entities.RegisterBindingAttribute(typeof(global::NORDEVEX.AttractorComponent), "additionParameters.y", true)]
        [Unity.Entities.RegisterBindingAttribute(typeof(global::NORDEVEX.AttractorComponent), "additionParameters.z", true)]
        [Unity.Entities.RegisterBindingAttribute(typeof(global::NORDEVEX.AttractorComponent), "additionParameters.x", true)]
        public Unity.Mathematics.float3 additionParameters;
        
        public void Convert(Unity.Entities.Entity __entity, Unity.Entities.EntityManager __dstManager, GameObjectConversionSystem __conversionSystem)
        {
            // The struct starts at default, so any component field not assigned below begins as
            // zero. A field added to AttractorComponent needs a matching line here.
            global::NORDEVEX.AttractorComponent component = default(global::NORDEVEX.AttractorComponent);
            component.attractorType = this.attractorType;
            component.appearAnimationType = this.appearAnimationType;
            component.idleAnimationType = this.idleAnimationType;
            component.subID = this.subID;
            // attracted is copied exactly as authored, so a prefab saved with it set produces an
            // entity that starts with that flag already true.
            component.attracted = this.attracted;
            component.attractDistance = this.attractDistance;
            component.useComponentDistance = this.useComponentDistance;
            component.speed = this.speed;
            component.bonus = this.bonus;
            component.origin = this.origin;
            component.rotation = this.rotation;
            component.streamId = this.streamId;
            component.animationParams = this.animationParams;
            component.displayFrame = this.displayFrame;
            component.attractAnimation = this.attractAnimation;
            component.targetScale = this.targetScale;
            component.additionParameters = this.additionParameters;
            // Attaches the filled struct to __entity, the entity the conversion system created for
            // this GameObject.
            __dstManager.AddComponentData<global::NORDEVEX.AttractorComponent>(__entity, component);
        }
    }
}
