/*
 * Copies five floats from the inspector into an EmissionEnemyControlComponent added to the
 * converted entity: a default value, a target value, a current time, and a start and an end frame.
 */
using System;
using Unity.Entities;
using UnityEngine;

namespace NORDEVEX
{
    [DisallowMultipleComponent]
    public class EmissionEnemyControlComponentAuthoring : MonoBehaviour, IConvertGameObjectToEntity
    {
        [RegisterBinding(typeof(EmissionEnemyControlComponent), "defaultValue")]
        public float defaultValue;

        [RegisterBinding(typeof(EmissionEnemyControlComponent), "targetValue")]
        public float targetValue;

        [RegisterBinding(typeof(EmissionEnemyControlComponent), "currentTime")]
        public float currentTime;

        [RegisterBinding(typeof(EmissionEnemyControlComponent), "startFrame")]
        public float startFrame;

        [RegisterBinding(typeof(EmissionEnemyControlComponent), "endFrame")]
        public float endFrame;

        /// <summary>
        /// No check ties startFrame to endFrame, so an inverted range such as start 10 and end 5 is
        /// stored as given, and currentTime is copied as its starting value.
        /// </summary>
        public void Convert(Entity entity, EntityManager dstManager, GameObjectConversionSystem conversionSystem)
        {
            var data = default(EmissionEnemyControlComponent);
            data.defaultValue = this.defaultValue;
            data.targetValue = this.targetValue;
            data.currentTime = this.currentTime;
            data.startFrame = this.startFrame;
            data.endFrame = this.endFrame;

            dstManager.AddComponentData(entity, data);
        }
    }
}
