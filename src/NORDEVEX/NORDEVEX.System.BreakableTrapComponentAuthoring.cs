/*
 * Converts the authoring GameObject's single trapId value into a BreakableTrapComponent on its
 * entity during conversion, with no other data.
 */
using Unity.Entities;
using System;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Burst;

namespace NORDEVEX
{
    [UnityEngine.DisallowMultipleComponent]
    public class BreakableTrapComponentAuthoring : UnityEngine.MonoBehaviour, IConvertGameObjectToEntity
    {
        
        /// <summary>
        /// If left unset, trapId holds its type's default value, and that is what the entity
        /// receives.
        /// </summary>
        [Unity.Entities.RegisterBindingAttribute(typeof(global::NORDEVEX.BreakableTrapComponent), "trapId")]
        public TrapID trapId;
        
        public void Convert(Unity.Entities.Entity __entity, Unity.Entities.EntityManager __dstManager, GameObjectConversionSystem __conversionSystem)
        {
            global::NORDEVEX.BreakableTrapComponent component = default(global::NORDEVEX.BreakableTrapComponent);
            component.trapId = this.trapId;
            __dstManager.AddComponentData<global::NORDEVEX.BreakableTrapComponent>(__entity, component);
        }
    }
}
