/*
 * Holds the settings of one collector condition: a target value, flags for collecting the maximum
 * or a value that satisfies valueComparator, single run or single floor limits, and character,
 * weapon tag, item and rarity fields, each paired with a require flag.
 */
namespace NORDEVEX.Collector
{
    [System.Serializable]
    public struct ConditionParameters
    {
        public int targetValue;

        public bool collectMaxValue;
        public bool collectValueSatisfyComparision;

        public bool requireCompleteInSingleRun;
        public bool requireCompleteInSingleFloor;

        // Some specific parameters for some type of collector.
        public bool requireCharacter;
        public bool requireWeaponTag;
        public bool requireItemId;
        public bool requireRarity;

        public CharacterID characterID;
        /// <summary>
        /// GreaterEqual is the 0 member, so an unset comparator means greater or equal.
        /// </summary>
        public ConditionValueCompareOperator valueComparator;

        public ItemTag itemTag;
        public ItemID itemID;
        public ItemRarity itemRarity;
    }
}
