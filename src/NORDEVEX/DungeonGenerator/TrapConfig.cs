using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace NORDEVEX.DungeonGenerator
{
    /// <summary>
    /// Trap counts by level. Each entry holds from its minLevel up to the next entry's minLevel;
    /// the lowest entry also holds every level below it.
    /// </summary>
    public class TrapConfig : ScriptableObject
    {
        public List<TrapConfigData> trapConfigData = new List<TrapConfigData>();

        public TrapConfigDataSelector GetTrapConfigByLevel(int level)
        {
            var result = new TrapConfigDataSelector
            {
                minLevel = 0,
                maxLevel = int.MaxValue,
                numberTrapData = new List<GeneratorNode.NumberTrapData>(),
            };

            var sorted = trapConfigData.OrderBy(x => x.minLevel).ToList();
            for (int i = 0; i < sorted.Count; i++)
            {
                int minLevel = i == 0 ? 0 : sorted[i].minLevel;
                int maxLevel = i < sorted.Count - 1 ? sorted[i + 1].minLevel - 1 : int.MaxValue;
                if (level < minLevel || level > maxLevel) continue;

                result.minLevel = minLevel;
                result.maxLevel = maxLevel;
                result.numberTrapData = sorted[i].numberTrapData ?? new List<GeneratorNode.NumberTrapData>();
                result.numberTrapType = sorted[i].numberTrapType;
                break;
            }

            return result;
        }
    }
}
