/*
 * Points to a host entity and carries the status effect, accumulated value, instanced item ID and
 * clear flag.
 */
using Unity.Entities;

namespace NORDEVEX
{
    public struct StatusIndicatorTargetComponent : IComponentData
    {
        public Entity hostEntity;
        public bool isEnemy;
        public bool isBreakle;
        
        public float accumulatedValue;
        public int instancedItemID;
        public StatusEffectID statusEffectID;
        public bool clearFlag;
    }
}
