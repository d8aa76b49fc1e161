using Unity.Entities;
using Unity.Mathematics;

namespace NORDEVEX
{
    /// <summary>
    /// Anchors an entity to a host: the host entity, a stream line id, an animation state with a
    /// frame range, anchor position and angle, a command id, a host-independence flag, display
    /// frame, speed and a completion flag.
    /// </summary>
    public struct EntityAnchorComponent : IComponentData
    {
        public Entity                           entityHost;
        public ChargeLineID                     anchorStreamLineID;
        public AnimStateID                      animStateID;
        public float2                           frameRange;
        public float3                           anchorPos;
        public float3                           angle;
        public AbilityCommand.AbilityCommandID  commandID;
        public bool                             notDependOnHost;
        public float                            displayFrame;

        public float                            speed;

        public bool completed;
    }
}
