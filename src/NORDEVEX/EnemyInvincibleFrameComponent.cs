/*
 * Invincibility window: a flag, the triggering animation state, and start and end frames.
 */
using Unity.Entities;

namespace NORDEVEX
{
    public struct EnemyInvincibleFrameComponent : IComponentData
    {
        public bool             isIframe;
        public AnimStateID      triggerState;
        public float            startFrame;
        public float            endFrame;
    }
}
