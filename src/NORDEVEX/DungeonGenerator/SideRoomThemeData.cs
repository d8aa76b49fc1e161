/*
 * Theme asset holding per-level side room themes and selecting the ones available at a given
 * level.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace NORDEVEX.DungeonGenerator
{
    [CreateAssetMenu(fileName = "SideRoomThemeData", menuName = "Map Generator Graph /Side Room Theme Data")]
    public class SideRoomThemeData : ThemeData
    {
        public List<SideRoomThemeDataByLevel> allThemeData;

        /// <summary>
        /// The result is sorted by minLevel, ascending. Example: minLevels 1, 3, 5 at level 4 give
        /// [1, 3].
        /// </summary>
        public List<SideRoomThemeDataByLevel> GetAllThemeByLevel(int level)
        {
            // Keeps themes that have unlocked by this level (minLevel at or below it).
            var themeByLevel = allThemeData.FindAll(theme => theme.minLevel <= level);
            // When none qualify, it falls back to the first list entry whatever its minLevel.
            // allThemeData must hold at least one entry, or the indexing throws.
            if (themeByLevel.Count == 0)
            {
                themeByLevel = new List<SideRoomThemeDataByLevel>() { allThemeData[0] };
            }
            return themeByLevel.OrderBy(x => x.minLevel).ToList();
        }

        public long CalculateMemoryData()
        {
            long memoryData = 0;
            return memoryData;
        }    
    }
}
