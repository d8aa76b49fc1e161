/*
 * Copies a buff type and a radius from the authoring GameObject into a BuffDomainComponent on the
 * converted entity.
 */
using Unity.Entities;

namespace NORDEVEX
{
    [UnityEngine.DisallowMultipleComponent]
    public class BuffDomainComponentAuthoring : UnityEngine.MonoBehaviour, IConvertGameObjectToEntity
    {
        
        [Unity.Entities.RegisterBindingAttribute(typeof(global::NORDEVEX.BuffDomainComponent), "buffType")]
        public global::NORDEVEX.BuffDomainType buffType;
        
        /// <summary>
        /// radius is copied without a range check, so a zero or negative inspector value reaches
        /// the component unchanged.
        /// </summary>
        [Unity.Entities.RegisterBindingAttribute(typeof(global::NORDEVEX.BuffDomainComponent), "radius")]
        public float radius;
        
        public void Convert(Unity.Entities.Entity __entity, Unity.Entities.EntityManager __dstManager, GameObjectConversionSystem __conversionSystem)
        {
            global::NORDEVEX.BuffDomainComponent component = default(global::NORDEVEX.BuffDomainComponent);
            component.buffType = this.buffType;
            component.radius = this.radius;
            __dstManager.AddComponentData<global::NORDEVEX.BuffDomainComponent>(__entity, component);
        }
    }
}
