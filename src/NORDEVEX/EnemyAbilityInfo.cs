/*
 * Pairs a KeepDistanceBehavior with a keep distance.
 */
using UnityEngine;

namespace NORDEVEX
{
    public struct EnemyAbilityInfo
    {
        public KeepDistanceBehavior keepDistanceBehavior;
        public float keepDistance;
    }
}
