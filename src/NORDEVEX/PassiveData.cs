using System;
using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// One meta upgrade bought between runs (PassiveDataManifest.list): its price and value per
    /// level, the stat it raises, if any, and how its card shows it.
    /// </summary>
    [Serializable]
    public class PassiveData
    {
        /// <summary>
        /// What a passive gives in a run at a level: a power-up when isPowerup is set.
        /// </summary>
        public struct EconomicPassive
        {
            public bool isPowerup;
            public Powerup powerup;
        }

        public PassiveID passiveID;
        public int maxLevel;
        // Entry i is for level i + 1.
        public List<int> prices = new List<int>();
        public List<float> values = new List<float>();

        [Header("Power-up")]
        public bool isPowerup;
        public PowerUpStatID powerupStatID;

        [Header("Display")]
        public bool usePercentageFormat;
        public string shortFormat;
        public Sprite icon;
        public Vector2 positionIcon;
        public Vector3 rotationIcon;
        public float scaleIcon;

        /// <summary>
        /// The value at a level (0 below level 1; the last entry past the end). With accumulate,
        /// the sum of the entries of levels 1..level instead.
        /// </summary>
        public float GetValuePassive(int level, bool accumulate = false)
        {
            if (level <= 0 || values.Count == 0)
                return 0f;

            level = Mathf.Min(level, values.Count);
            if (!accumulate)
                return values[level - 1];

            var sum = 0f;
            for (var i = 0; i < level; i++)
            {
                sum += values[i];
            }

            return sum;
        }

        // The price of buying the given level (-1 when there is none).
        public int GetUpgradePrice(int level)
        {
            if (level <= 0 || level > prices.Count)
                return -1;

            return prices[level - 1];
        }

        // Everything paid to reach the level.
        public int GetPriceRefund(int level)
        {
            var total = 0;
            for (var i = 1; i <= level; i++)
            {
                var price = GetUpgradePrice(i);
                if (price > 0)
                    total += price;
            }

            return total;
        }

        public EconomicPassive GetEconomicPassive(int level)
        {
            if (!isPowerup || level <= 0)
                return new EconomicPassive();

            return new EconomicPassive
            {
                isPowerup = true,
                powerup = new Powerup { powerupStatID = powerupStatID, value = GetValuePassive(level) }
            };
        }

        public string GetStringPositive()
        {
            return values.Count > 0 && values[0] < 0 ? "" : "+";
        }

        public static string GetPassiveKeyName(PassiveID passiveID)
        {
            return "UI_Upgrade_Character_" + passiveID + "_Name";
        }
    }
}
