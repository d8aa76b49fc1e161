/*
 * Indicator state component holding a cleaning flag and a timer.
 */
using Unity.Entities;

namespace NORDEVEX
{
    public struct StatusIndicatorComponent : IComponentData
    {
        public bool isCleaning;
        public float timer;
    }
}
