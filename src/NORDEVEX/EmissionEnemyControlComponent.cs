/*
 * Emission control for an enemy: a default and target value, current time, and a start-to-end
 * frame window.
 */
using Unity.Entities;

namespace NORDEVEX
{
    public struct EmissionEnemyControlComponent : IComponentData
    {
        public float defaultValue;
        public float targetValue;
        public float currentTime;

        public float startFrame;
        public float endFrame;
    }
}
