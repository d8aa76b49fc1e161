/*
 * Copies debuff-domain settings from an authoring GameObject into a DebuffDomainComponent on its
 * converted entity. Convert assigns eight serialized fields one-to-one into a default struct,
 * which AddComponentData then attaches. These include domainID, an authored position,
 * availableEffects, a radius, two modifier limits, speedModFunction and a status-effect ID.
 */
using Unity.Entities;

namespace NORDEVEX
{
    [UnityEngine.DisallowMultipleComponent]
    public class DebuffDomainComponentAuthoring : UnityEngine.MonoBehaviour, IConvertGameObjectToEntity
    {
        
        [Unity.Entities.RegisterBindingAttribute(typeof(global::NORDEVEX.DebuffDomainComponent), "domainID")]
        public DebuffDomainID domainID;
        
        /// <summary>
        /// position is entered in the inspector and is not read from the GameObject's transform.
        /// Each lane is bound separately.
        /// </summary>
        [Unity.Entities.RegisterBindingAttribute(typeof(global::NORDEVEX.DebuffDomainComponent), "position.y", true)]
        [Unity.Entities.RegisterBindingAttribute(typeof(global::NORDEVEX.DebuffDomainComponent), "position.x", true)]
        [Unity.Entities.RegisterBindingAttribute(typeof(global::NORDEVEX.DebuffDomainComponent), "position.z", true)]
        public Unity.Mathematics.float3 position;
        
        [Unity.Entities.RegisterBindingAttribute(typeof(global::NORDEVEX.DebuffDomainComponent), "availableEffects")]
        public global::NORDEVEX.DebuffDomainEffectType availableEffects;
        
        [Unity.Entities.RegisterBindingAttribute(typeof(global::NORDEVEX.DebuffDomainComponent), "radius")]
        public float radius;
        
        /// <summary>
        /// damageTakenModMax and speedModMin are copied with no check on their values, so any float
        /// passes through.
        /// </summary>
        [Unity.Entities.RegisterBindingAttribute(typeof(global::NORDEVEX.DebuffDomainComponent), "damageTakenModMax")]
        public float damageTakenModMax;
        
        [Unity.Entities.RegisterBindingAttribute(typeof(global::NORDEVEX.DebuffDomainComponent), "speedModMin")]
        public float speedModMin;
        
        [Unity.Entities.RegisterBindingAttribute(typeof(global::NORDEVEX.DebuffDomainComponent), "speedModFunction")]
        public DebuffDomainFunction speedModFunction;
        
        [Unity.Entities.RegisterBindingAttribute(typeof(global::NORDEVEX.DebuffDomainComponent), "debuffID")]
        public StatusEffectID debuffID;
        
        public void Convert(Unity.Entities.Entity __entity, Unity.Entities.EntityManager __dstManager, GameObjectConversionSystem __conversionSystem)
        {
            // The struct starts at default, so any component field not assigned below stays zero.
            global::NORDEVEX.DebuffDomainComponent component = default(global::NORDEVEX.DebuffDomainComponent);
            component.domainID = this.domainID;
            component.position = this.position;
            component.availableEffects = this.availableEffects;
            component.radius = this.radius;
            component.damageTakenModMax = this.damageTakenModMax;
            component.speedModMin = this.speedModMin;
            component.speedModFunction = this.speedModFunction;
            component.debuffID = this.debuffID;
            __dstManager.AddComponentData<global::NORDEVEX.DebuffDomainComponent>(__entity, component);
        }
    }
}
