/*
 * Dynamic buffer element holding one status effect per entry, with its duration, values, indicator
 * link, VFX entity and current and previous instanced item IDs.
 */
using Unity.Entities;

namespace NORDEVEX
{
    /// <summary>
    /// Up to four elements are kept inline in the chunk; a fifth moves the buffer to heap memory.
    /// </summary>
    [InternalBufferCapacity(4)]
    public struct StatusEffectComponent : IBufferElementData
    {
        public StatusEffectID statusID;
        public float duration;
        public float value;
        public float accumulatedValue;
        public bool indicatorInitialized;
        public Entity indicatorEntity;
        public byte indicatorId;
        public bool isLingeringEffect;
        public Entity vfxEntity;
        public bool isEnemy;
        public int currentInstancedItemID;
        public int previousInstancedItemID;
    }
}
