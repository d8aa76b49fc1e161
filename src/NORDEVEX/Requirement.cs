/*
 * Two material amounts plus a ConditionUnlockItem.
 */
using System;

namespace NORDEVEX
{
    [Serializable]
    public struct Requirement
    {
        public int material1;
        public int material2;
        public ConditionUnlockItem conditionUnlockItem;
    }
}
