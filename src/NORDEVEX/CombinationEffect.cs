/*
 * Combination effect kinds with two aliases, plus a serializable target that selects an item, a
 * tag or all.
 */
using System;

namespace NORDEVEX
{
    public enum CombinationEffectType
    {
        EffectTarget = 0,
        EffectSelf = 1,
        MakeChanges = 2,
        PreventChanges = 3,
        OnSelfCombination = EffectSelf,
        /// <summary>
        /// OnExternalCombination equals EffectTarget (0) and OnSelfCombination equals EffectSelf
        /// (1).
        /// </summary>
        OnExternalCombination = EffectTarget,
    }

    [Serializable]
    public struct CombinationTarget
    {
        public TargetType targetType;
        public InventoryItemData item;
        public ItemTag tag;
        public enum TargetType
        {
            Item = 0,
            Tag = 1,
            /// <summary>
            /// All is fixed at 9999, so kinds added between 1 and 9999 leave its value unchanged.
            /// </summary>
            All = 9999,
        }
    }
}
