/*
 * Copies charge settings from an authoring GameObject into a ChargeComponent on its converted
 * entity. Convert starts from a default struct and assigns each of the sixteen serialized fields
 * to its same-named component field. It then adds the result with AddComponentData. The fields
 * carried across unchanged are chargePattern, chargeBehaviour, chargeLineID, three float3 vectors,
 * a delay, a quaternion, two distance values, two float4 parameter blocks, two flags, a state
 * integer and a timer.
 */
using Unity.Entities;

namespace NORDEVEX
{
    /// <summary>
    /// DisallowMultipleComponent limits each GameObject to one instance, so the entity gets a
    /// single ChargeComponent from it.
    /// </summary>
    [UnityEngine.DisallowMultipleComponent]
    public class ChargeComponentAuthoring : UnityEngine.MonoBehaviour, IConvertGameObjectToEntity
    {
        
        [Unity.Entities.RegisterBindingAttribute(typeof(global::NORDEVEX.ChargeComponent), "chargePattern")]
        public UnitChargePattern chargePattern;
        
        [Unity.Entities.RegisterBindingAttribute(typeof(global::NORDEVEX.ChargeComponent), "chargeBehaviour")]
        public UnitChargeBehaviour chargeBehaviour;
        
        [Unity.Entities.RegisterBindingAttribute(typeof(global::NORDEVEX.ChargeComponent), "chargeLineID")]
        public ChargeLineID chargeLineID;
        
        /// <summary>
        /// chargeSourcePosition and chargeTarget are plain authored vectors. They are not read from
        /// any transform during conversion, only copied as entered.
        /// </summary>
        [Unity.Entities.RegisterBindingAttribute(typeof(global::NORDEVEX.ChargeComponent), "chargeSourcePosition.x", true)]
        [Unity.Entities.RegisterBindingAttribute(typeof(global::NORDEVEX.ChargeComponent), "chargeSourcePosition.y", true)]
        [Unity.Entities.RegisterBindingAttribute(typeof(global::NORDEVEX.ChargeComponent), "chargeSourcePosition.z", true)]
        public Unity.Mathematics.float3 chargeSourcePosition;
        
        [Unity.Entities.RegisterBindingAttribute(typeof(global::NORDEVEX.ChargeComponent), "chargeTarget.x", true)]
        [Unity.Entities.RegisterBindingAttribute(typeof(global::NORDEVEX.ChargeComponent), "chargeTarget.y", true)]
        [Unity.Entities.RegisterBindingAttribute(typeof(global::NORDEVEX.ChargeComponent), "chargeTarget.z", true)]
        public Unity.Mathematics.float3 chargeTarget;
        
        /// <summary>
        /// chargeDirection is copied without normalization, so its length is exactly what the
        /// inspector holds.
        /// </summary>
        [Unity.Entities.RegisterBindingAttribute(typeof(global::NORDEVEX.ChargeComponent), "chargeDirection.z", true)]
        [Unity.Entities.RegisterBindingAttribute(typeof(global::NORDEVEX.ChargeComponent), "chargeDirection.x", true)]
        [Unity.Entities.RegisterBindingAttribute(typeof(global::NORDEVEX.ChargeComponent), "chargeDirection.y", true)]
        public Unity.Mathematics.float3 chargeDirection;
        
        [Unity.Entities.RegisterBindingAttribute(typeof(global::NORDEVEX.ChargeComponent), "delay")]
        public float delay;
        
        /// <summary>
        /// The quaternion is bound as one path. An untouched field is the all-zero quaternion
        /// (0,0,0,0), not identity.
        /// </summary>
        [Unity.Entities.RegisterBindingAttribute(typeof(global::NORDEVEX.ChargeComponent), "currentQuaternion")]
        public Unity.Mathematics.quaternion currentQuaternion;
        
        /// <summary>
        /// chargeDistance is a float2 whose two lanes are bound separately. No ordering between x
        /// and y is enforced here.
        /// </summary>
        [Unity.Entities.RegisterBindingAttribute(typeof(global::NORDEVEX.ChargeComponent), "chargeDistance.x", true)]
        [Unity.Entities.RegisterBindingAttribute(typeof(global::NORDEVEX.ChargeComponent), "chargeDistance.y", true)]
        public Unity.Mathematics.float2 chargeDistance;
        
        [Unity.Entities.RegisterBindingAttribute(typeof(global::NORDEVEX.ChargeComponent), "contractDistance")]
        public float contractDistance;
        
        /// <summary>
        /// The four lanes of parameters and the four of additionalParameters below each have their
        /// own path. Neither block is interpreted during conversion.
        /// </summary>
        [Unity.Entities.RegisterBindingAttribute(typeof(global::NORDEVEX.ChargeComponent), "parameters.x", true)]
        [Unity.Entities.RegisterBindingAttribute(typeof(global::NORDEVEX.ChargeComponent), "parameters.z", true)]
        [Unity.Entities.RegisterBindingAttribute(typeof(global::NORDEVEX.ChargeComponent), "parameters.w", true)]
        [Unity.Entities.RegisterBindingAttribute(typeof(global::NORDEVEX.ChargeComponent), "parameters.y", true)]
        public Unity.Mathematics.float4 parameters;
        
        [Unity.Entities.RegisterBindingAttribute(typeof(global::NORDEVEX.ChargeComponent), "additionalParameters.x", true)]
        [Unity.Entities.RegisterBindingAttribute(typeof(global::NORDEVEX.ChargeComponent), "additionalParameters.y", true)]
        [Unity.Entities.RegisterBindingAttribute(typeof(global::NORDEVEX.ChargeComponent), "additionalParameters.z", true)]
        [Unity.Entities.RegisterBindingAttribute(typeof(global::NORDEVEX.ChargeComponent), "additionalParameters.w", true)]
        public Unity.Mathematics.float4 additionalParameters;
        
        [Unity.Entities.RegisterBindingAttribute(typeof(global::NORDEVEX.ChargeComponent), "boolParameter")]
        public bool boolParameter;
        
        [Unity.Entities.RegisterBindingAttribute(typeof(global::NORDEVEX.ChargeComponent), "isPredictHero")]
        public bool isPredictHero;
        
        /// <summary>
        /// state and timer are copied as authored, so a non-zero inspector value makes the entity
        /// start from that value rather than zero.
        /// </summary>
        [Unity.Entities.RegisterBindingAttribute(typeof(global::NORDEVEX.ChargeComponent), "state")]
        public int state;
        
        [Unity.Entities.RegisterBindingAttribute(typeof(global::NORDEVEX.ChargeComponent), "timer")]
        public float timer;
        
        public void Convert(Unity.Entities.Entity __entity, Unity.Entities.EntityManager __dstManager, GameObjectConversionSystem __conversionSystem)
        {
            // Fields of ChargeComponent not assigned below keep their zero default. A field added
            // to the component needs its own copy line here.
            global::NORDEVEX.ChargeComponent component = default(global::NORDEVEX.ChargeComponent);
            component.chargePattern = this.chargePattern;
            component.chargeBehaviour = this.chargeBehaviour;
            component.chargeLineID = this.chargeLineID;
            component.chargeSourcePosition = this.chargeSourcePosition;
            component.chargeTarget = this.chargeTarget;
            component.chargeDirection = this.chargeDirection;
            component.delay = this.delay;
            component.currentQuaternion = this.currentQuaternion;
            component.chargeDistance = this.chargeDistance;
            component.contractDistance = this.contractDistance;
            component.parameters = this.parameters;
            component.additionalParameters = this.additionalParameters;
            component.boolParameter = this.boolParameter;
            component.isPredictHero = this.isPredictHero;
            component.state = this.state;
            component.timer = this.timer;
            // Attaches the completed struct to the entity created for this GameObject.
            __dstManager.AddComponentData<global::NORDEVEX.ChargeComponent>(__entity, component);
        }
    }
}
