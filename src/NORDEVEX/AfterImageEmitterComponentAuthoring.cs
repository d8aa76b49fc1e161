/*
 * Converts a GameObject's after-image emitter settings into an AfterImageEmitterComponent on its
 * entity. Convert copies each inspector field into the member of the same name and adds the result
 * through the destination EntityManager. RegisterBinding ties each field to its member, with one
 * binding per axis for the float3 offset and the float4 colorOverride.
 */
using Unity.Entities;
using UnityEngine;
using Unity.Mathematics;
using System;

namespace NORDEVEX
{
    [DisallowMultipleComponent]
    public class AfterImageEmitterComponentAuthoring : MonoBehaviour, IConvertGameObjectToEntity
    {
        [RegisterBinding(typeof(AfterImageEmitterComponent), nameof(AfterImageEmitterComponent.lifetime))]
        public float lifetime;
        [RegisterBinding(typeof(AfterImageEmitterComponent), nameof(AfterImageEmitterComponent.interval))]
        public float interval;
        /// <summary>
        /// timer is authored like the other settings and copied as its starting value. Nothing here
        /// resets it or relates it to interval or lifetime.
        /// </summary>
        [RegisterBinding(typeof(AfterImageEmitterComponent), nameof(AfterImageEmitterComponent.timer))]
        public float timer;
        [RegisterBinding(typeof(AfterImageEmitterComponent), nameof(AfterImageEmitterComponent.propID))]
        public EntityPropID propID;
        [RegisterBinding(typeof(AfterImageEmitterComponent), nameof(AfterImageEmitterComponent.offset) + ".x", true)]
        [RegisterBinding(typeof(AfterImageEmitterComponent), nameof(AfterImageEmitterComponent.offset) + ".y", true)]
        [RegisterBinding(typeof(AfterImageEmitterComponent), nameof(AfterImageEmitterComponent.offset) + ".z", true)]
        public float3 offset;
        [RegisterBinding(typeof(AfterImageEmitterComponent), nameof(AfterImageEmitterComponent.changeScale))]
        public bool changeScale;
        [RegisterBinding(typeof(AfterImageEmitterComponent), nameof(AfterImageEmitterComponent.scaleValue))]
        public float scaleValue;
        [RegisterBinding(typeof(AfterImageEmitterComponent), nameof(AfterImageEmitterComponent.useOffsetRotation))]
        public bool useOffsetRotation;
        /// <summary>
        /// This field is a quaternion, so the single assignment in Convert copies all four of its
        /// values. It is bound with one RegisterBinding for the whole member, not one per axis like
        /// offset.
        /// </summary>
        [RegisterBinding(typeof(AfterImageEmitterComponent), nameof(AfterImageEmitterComponent.eulerOffsetRotation))]
        public quaternion eulerOffsetRotation;
        [RegisterBinding(typeof(AfterImageEmitterComponent), nameof(AfterImageEmitterComponent.useGradient))]
        public bool useGradient;
        /// <summary>
        /// colorOverride binds x, y, z and w separately. It is copied even when useGradient is set,
        /// because Convert does not branch on any flag.
        /// </summary>
        [RegisterBinding(typeof(AfterImageEmitterComponent), nameof(AfterImageEmitterComponent.colorOverride) + ".x", true)]
        [RegisterBinding(typeof(AfterImageEmitterComponent), nameof(AfterImageEmitterComponent.colorOverride) + ".y", true)]
        [RegisterBinding(typeof(AfterImageEmitterComponent), nameof(AfterImageEmitterComponent.colorOverride) + ".z", true)]
        [RegisterBinding(typeof(AfterImageEmitterComponent), nameof(AfterImageEmitterComponent.colorOverride) + ".w", true)]
        public float4 colorOverride;

        /// <summary>
        /// Starts from a default component and overwrites every member, so the result depends only
        /// on the authored fields.
        /// </summary>
        public void Convert(Entity __entity, EntityManager __dstManager, GameObjectConversionSystem __conversionSystem)
        {
            AfterImageEmitterComponent dataComp = new AfterImageEmitterComponent();
            dataComp.lifetime = lifetime;
            dataComp.interval = interval;
            dataComp.timer = timer;
            dataComp.propID = propID;
            dataComp.offset = offset;
            dataComp.changeScale = changeScale;
            dataComp.scaleValue = scaleValue;
            dataComp.useOffsetRotation = useOffsetRotation;
            dataComp.eulerOffsetRotation = eulerOffsetRotation;
            dataComp.useGradient = useGradient;
            dataComp.colorOverride = colorOverride;
            __dstManager.AddComponentData(__entity, dataComp);
        }
    }
}
