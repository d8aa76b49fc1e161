using System;
using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// The shop's odds: the chance of each rarity per shop level, the extra weight luck gives the
    /// rarer tiers, the reroll price per level and how many accessories a shop offers.
    /// Rows are looked up by level and clamped to the last row, so the table need not list every
    /// floor.
    /// </summary>
    [CreateAssetMenu(menuName = "Database/ItemRarityTable")]
    public class ItemRarityTable : ScriptableObject
    {
        [Serializable]
        public struct RarityChance
        {
            public ItemRarity rarity;
            public float chance;
        }

        [Serializable]
        public class LevelRarity
        {
            public List<RarityChance> chances = new List<RarityChance>();
        }

        /// <summary>
        /// From minLuck on, the chance of every rarity but the first of a row is multiplied by
        /// 1 + bonusRatio.
        /// </summary>
        [Serializable]
        public class LuckChance
        {
            public int minLuck;
            public float bonusRatio;
        }

        [Serializable]
        public struct RollCost
        {
            public int baseCost;
            public int costPerReroll;
        }

        [Serializable]
        public struct ItemCountRange
        {
            public int minWeapons;
            public int itemMin;
            public int itemMax;
        }

        public List<LevelRarity> levelRarities = new List<LevelRarity>();
        public List<LuckChance> luckChances = new List<LuckChance>();
        public List<RollCost> rollCosts = new List<RollCost>();
        public List<ItemCountRange> accessoryCountRanges = new List<ItemCountRange>();

        private static T AtLevel<T>(List<T> list, int level)
        {
            return list[Mathf.Clamp(level, 0, list.Count - 1)];
        }

        /// <summary>
        /// For example base 5 and 2 per reroll give 5, 7, 9 ... for the rerolls of a visit.
        /// </summary>
        public int GetRollCostForLevel(int level, int rerolls)
        {
            if (rollCosts.Count == 0) return 0;
            var cost = AtLevel(rollCosts, level);
            return cost.baseCost + cost.costPerReroll * Mathf.Max(0, rerolls);
        }

        /// <summary>
        /// The entry with the highest minLuck not above luck; below every entry, no bonus.
        /// </summary>
        public LuckChance GetLuckChance(int luck)
        {
            LuckChance result = null;
            foreach (var luckChance in luckChances)
            {
                if (luckChance.minLuck <= luck && (result == null || luckChance.minLuck > result.minLuck))
                {
                    result = luckChance;
                }
            }

            return result ?? new LuckChance();
        }

        /// <summary>
        /// The entry with the highest minWeapons not above the number of weapons in the bag.
        /// </summary>
        public ItemCountRange GetItemCountRange(int weaponCount)
        {
            var result = new ItemCountRange();
            var found = false;
            foreach (var range in accessoryCountRanges)
            {
                if (range.minWeapons <= weaponCount && (!found || range.minWeapons > result.minWeapons))
                {
                    result = range;
                    found = true;
                }
            }

            return result;
        }

        public ItemRarity RollTier(int level, LuckChance luckChance, URandom rand, bool ignoreLuck)
        {
            if (levelRarities.Count == 0) return default;
            var row = AtLevel(levelRarities, level).chances;
            var bonus = ignoreLuck || luckChance == null ? 0f : luckChance.bonusRatio;

            var table = new ChancefTable<ItemRarity>();
            for (var i = 0; i < row.Count; i++)
            {
                table.AddRange(i == 0 ? row[i].chance : row[i].chance * (1 + bonus), row[i].rarity);
            }

            return table.CanRoll ? table.RollWithinMaxRange(rand) : default;
        }
    }
}
