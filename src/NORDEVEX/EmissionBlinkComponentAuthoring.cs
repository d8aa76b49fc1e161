/*
 * Converts an authored GameObject into an entity with an EmissionBlinkComponent. It copies the
 * enable flag, the counts, the easing choice, the timing values and the start and end emission
 * values field by field from the inspector into a zeroed struct, then adds that struct to the
 * entity.
 */
using System;
using Unity.Entities;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// Only one instance fits on a GameObject, so this script yields at most one
    /// EmissionBlinkComponent.
    /// </summary>
    [DisallowMultipleComponent]
    public class EmissionBlinkComponentAuthoring : MonoBehaviour, IConvertGameObjectToEntity
    {
        [RegisterBinding(typeof(EmissionBlinkComponent), "enable")]
        public bool enable;

        [RegisterBinding(typeof(EmissionBlinkComponent), "blinkCount")]
        public int blinkCount;

        [RegisterBinding(typeof(EmissionBlinkComponent), "count")]
        public int count;

        [RegisterBinding(typeof(EmissionBlinkComponent), "blinkEase")]
        public InterporlationEases blinkEase;

        [RegisterBinding(typeof(EmissionBlinkComponent), "timer")]
        public float timer;

        [RegisterBinding(typeof(EmissionBlinkComponent), "duration")]
        public float duration;

        [RegisterBinding(typeof(EmissionBlinkComponent), "startEmissionValue")]
        public float startEmissionValue;

        [RegisterBinding(typeof(EmissionBlinkComponent), "endEmissionValue")]
        public float endEmissionValue;

        public void Convert(Entity entity, EntityManager dstManager, GameObjectConversionSystem conversionSystem)
        {
            // The struct starts zeroed and every field is overwritten below. The inspector values,
            // including any starting timer or count, therefore become the component's initial
            // state exactly as entered.
            var data = default(EmissionBlinkComponent);
            data.enable = this.enable;
            data.blinkCount = this.blinkCount;
            data.count = this.count;
            data.blinkEase = this.blinkEase;
            data.timer = this.timer;
            data.duration = this.duration;
            data.startEmissionValue = this.startEmissionValue;
            data.endEmissionValue = this.endEmissionValue;

            dstManager.AddComponentData(entity, data);
        }
    }
}
