/*
 * Unlock condition kinds; None (0) is the default.
 */
using System;

namespace NORDEVEX
{
    [Serializable]
    public enum ConditionUnlock
    {
        None,
        CountNumberItemUnlocked,
        CountNumberItemUnlockedByTag,
        FinishQuest
    }
}
