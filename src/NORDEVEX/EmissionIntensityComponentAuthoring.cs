/*
 * Puts the single authored Value onto the converted entity as an EmissionIntensityComponent,
 * starting from a zeroed struct so any other field stays zero.
 */
using System;
using Unity.Entities;
using UnityEngine;

namespace NORDEVEX
{
    [DisallowMultipleComponent]
    public class EmissionIntensityComponentAuthoring : MonoBehaviour, IConvertGameObjectToEntity
    {
        [RegisterBinding(typeof(EmissionIntensityComponent), "Value")]
        public float Value;

        public void Convert(Entity entity, EntityManager dstManager, GameObjectConversionSystem conversionSystem)
        {
            var data = default(EmissionIntensityComponent);
            data.Value = this.Value;

            dstManager.AddComponentData(entity, data);
        }
    }
}
