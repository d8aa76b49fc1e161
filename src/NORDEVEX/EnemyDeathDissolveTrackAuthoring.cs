/*
 * Copies one authored float into an EnemyDeathDissolveTrack on the converted entity. The struct
 * starts zeroed, and only value is set before AddComponentData.
 */
using System;
using Unity.Entities;
using UnityEngine;

namespace NORDEVEX
{
    [DisallowMultipleComponent]
    public class EnemyDeathDissolveTrackAuthoring : MonoBehaviour, IConvertGameObjectToEntity
    {
        [RegisterBinding(typeof(EnemyDeathDissolveTrack), "value")]
        public float value;

        public void Convert(Entity entity, EntityManager dstManager, GameObjectConversionSystem conversionSystem)
        {
            var data = default(EnemyDeathDissolveTrack);
            data.value = this.value;

            dstManager.AddComponentData(entity, data);
        }
    }
}
