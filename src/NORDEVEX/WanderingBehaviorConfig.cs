/*
 * Wander distances and radius stored as bytes, so each ranges from 0 to 255.
 */
using System;

namespace NORDEVEX
{
    [Serializable]
    public struct WanderingBehaviorConfig
    {
        public byte wanderingActivationDistance;
        public byte wanderingBreakDistance;
        public byte wanderingRadius;
    }
}
