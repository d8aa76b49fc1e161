/*
 * Serializable default movement setup: a wandering behavior and its config, plus a keep-distance
 * behavior and its distance.
 */
using System;

namespace NORDEVEX
{
    [Serializable]
    public struct WanderingBehaviourDefaultData
    {
        public WanderingBehavior         wanderingBehavior;
        public WanderingBehaviorConfig   wanderingBehaviorConfig;
        public KeepDistanceBehavior      keepDistanceBehavior;
        public float                     keepDistance;
    }
}
