using System;
using System.Collections.Generic;

namespace NORDEVEX.DungeonGenerator
{
    /// <summary>
    /// Trap configs weighted by chance; GetTrapConfig rolls one of them.
    /// </summary>
    [Serializable]
    public class RollTrapData
    {
        public List<TrapConfigByChance> trapConfigByChance = new List<TrapConfigByChance>();

        public RollTrapData Clone()
        {
            return new RollTrapData()
            {
                trapConfigByChance = trapConfigByChance != null
                    ? new List<TrapConfigByChance>(trapConfigByChance)
                    : new List<TrapConfigByChance>(),
            };
        }

        /// <summary>
        /// False when no entry has a chance above zero and a config.
        /// </summary>
        public bool GetTrapConfig(out TrapConfig trapConfig)
        {
            trapConfig = null;
            if (trapConfigByChance == null) return false;

            var table = new ChancefTable<TrapConfig>();
            foreach (var data in trapConfigByChance)
            {
                if (data.trapConfig == null) continue;
                table.AddRange(data.chance, data.trapConfig);
            }

            if (!table.CanRoll) return false;

            trapConfig = table.RollWithinMaxRange(URandom.CreateSeeded());
            return true;
        }
    }
}
