/*
 * Serializable struct pairing one Condition and an unlockable reward asset with two int reward
 * fields and a Condition array of prerequisites.
 */
using System;

namespace NORDEVEX.Collector
{
    [Serializable]
    public struct UnlockableEntry
    {
        public Condition                    condition;
        public UnlockableScriptableObject                unlockReward;
        public int                          rewardMaterial1;
        public int                          rewardMaterial2;
        public Condition[]                  prerequisites;
    }
}
