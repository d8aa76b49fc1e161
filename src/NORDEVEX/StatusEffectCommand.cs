/*
 * Describes one status-effect action as a flat struct: commandType selects the action, and the
 * other fields carry whatever that action needs, such as the target and indicator entities, a
 * position, values, enemy and breakable flags and an instanced item ID.
 */
using Unity.Entities;
using Unity.Mathematics;

namespace NORDEVEX
{
    public struct StatusEffectCommand
    {
        /// <summary>
        /// Values follow declaration order from zero, so inserting a member shifts the numeric
        /// value of every later one.
        /// </summary>
        public enum StatusEffectCommandID
        {
            InitIndicator,
            ClearIndicator,
            StopIndicator,
            SpawnDamageNumber,
            WriteAccumulatedValueToIndicator,
            ChangeInstancedItemID,
            AddDamageStatistic,
        }

        public StatusEffectCommandID commandType;
        public StatusEffectID statusID;
        
        public Entity entity;
        public Entity indicatorEntity;
        public int indicatorId;
        public float3 position;
        
        /// <summary>
        /// This should be effect value for init and accumulated value for clear
        /// </summary>
        public float value;

        public bool isEnemy;
        public bool isBreakable;
        public float accumulatedValue;

        public int instancedItemID;
    }
}
