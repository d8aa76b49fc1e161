/*
 * Copies tween settings (from, to, duration, time and a flag) from an authoring GameObject into a
 * DisplayFrameTweenComponent on its converted entity during conversion.
 */
using Unity.Entities;

namespace NORDEVEX
{
    [UnityEngine.DisallowMultipleComponent]
    public class DisplayFrameTweenComponentAuthoring : UnityEngine.MonoBehaviour, IConvertGameObjectToEntity
    {
        
        [Unity.Entities.RegisterBindingAttribute(typeof(global::NORDEVEX.DisplayFrameTweenComponent), "from")]
        public float from;
        
        [Unity.Entities.RegisterBindingAttribute(typeof(global::NORDEVEX.DisplayFrameTweenComponent), "to")]
        public float to;
        
        /// <summary>
        /// duration is not checked, so zero or negative values reach the component as entered.
        /// </summary>
        [Unity.Entities.RegisterBindingAttribute(typeof(global::NORDEVEX.DisplayFrameTweenComponent), "duration")]
        public float duration;
        
        /// <summary>
        /// time is copied as authored, so a non-zero value gives the entity that starting time
        /// rather than zero.
        /// </summary>
        [Unity.Entities.RegisterBindingAttribute(typeof(global::NORDEVEX.DisplayFrameTweenComponent), "time")]
        public float time;
        
        [Unity.Entities.RegisterBindingAttribute(typeof(global::NORDEVEX.DisplayFrameTweenComponent), "isDisplayFrame")]
        public bool isDisplayFrame;
        
        public void Convert(Unity.Entities.Entity __entity, Unity.Entities.EntityManager __dstManager, GameObjectConversionSystem __conversionSystem)
        {
            // Any component field not assigned below keeps its zero default.
            global::NORDEVEX.DisplayFrameTweenComponent component = default(global::NORDEVEX.DisplayFrameTweenComponent);
            component.from = this.from;
            component.to = this.to;
            component.duration = this.duration;
            component.time = this.time;
            component.isDisplayFrame = this.isDisplayFrame;
            __dstManager.AddComponentData<global::NORDEVEX.DisplayFrameTweenComponent>(__entity, component);
        }
    }
}
