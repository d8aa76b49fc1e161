/*
 * Holds per-level lists of weighted theme variant groups for the dungeon generator. GetThemeData
 * keeps the level entries whose window contains the level, falling back to the first entry, then
 * rolls one group by its chance and returns that group's variant list. GetAllThemeGraph flattens
 * every level and group through the structs' own GetAllThemeGraph methods, which keep only
 * variants whose type uses a graph. The Use properties on ThemeVariantData tell which of its
 * fields a given variant type reads.
 */
using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX.DungeonGenerator
{
    [System.Serializable]
    public struct ThemeVariantData
    {
        public ThemeVariantType themeVariantType;
        /// <summary>
        /// Read only when UseVector2Int is true.
        /// </summary>
        public Vector2Int size;
        /// <summary>
        /// Read only when UseThemeGraph is true.
        /// </summary>
        public DungeonThemeGraph themeVariant;
        /// <summary>
        /// Read only when UseListWallData is true.
        /// </summary>
        public List<WallData> numberWallData;

        public bool UseVector2Int
        {
            get
            {
                // Size is used only by the MinSize and MaxSize variants.
                return themeVariantType == ThemeVariantType.MinSize || themeVariantType == ThemeVariantType.MaxSize;
            }
        }
        public bool UseThemeGraph
        {
            get
            {
                // Six of the variant types use a graph, while MinSize and MaxSize do not.
                return themeVariantType == ThemeVariantType.Decor || themeVariantType == ThemeVariantType.Floor || themeVariantType == ThemeVariantType.Trap || themeVariantType == ThemeVariantType.Wall || themeVariantType == ThemeVariantType.WallDepth || themeVariantType == ThemeVariantType.FloorObstacle;
            }
        }
        public bool UseListWallData
        {
            get
            {
                // Wall list is used only by the Wall and WallDepth variants, both of which also
                // use a graph.
                return themeVariantType == ThemeVariantType.Wall || themeVariantType == ThemeVariantType.WallDepth;
            }
        }
    }    
    [System.Serializable]
    public struct ThemeVariantChance
    {
        /// <summary>
        /// This is the group's weight in the GetThemeData roll; a weight of zero or less keeps the
        /// group out of the roll.
        /// </summary>
        public float chance;
        public List<ThemeVariantData> themeVariantData;

        /// <summary>
        /// Collects graphs only from entries whose type uses a theme graph.
        /// </summary>
        public List<DungeonThemeGraph> GetAllThemeGraph()
        {
            List<DungeonThemeGraph> dungeonThemeGraphs = new List<DungeonThemeGraph>();
            if (themeVariantData != null && themeVariantData.Count > 0)
            {
                foreach (var item in themeVariantData)
                {
                    if (item.UseThemeGraph)
                    {
                        // The graph is added exactly as stored, so an unassigned field adds null
                        // and repeated graphs appear repeatedly.
                        dungeonThemeGraphs.Add(item.themeVariant);
                    }
                }
            }
            return dungeonThemeGraphs;
        }
    }
    [System.Serializable]
    public struct ThemeVariantDataByLevel
    {
        /// <summary>
        /// The window includes minLevel and excludes maxLevel, as GetThemeData tests it; minLevel 1
        /// with maxLevel 5 matches levels 1 to 4.
        /// </summary>
        public int minLevel;
        public int maxLevel;
        public List<ThemeVariantChance> themeVariantData;

        public List<DungeonThemeGraph> GetAllThemeGraph()
        {
            List<DungeonThemeGraph> dungeonThemeGraphs = new List<DungeonThemeGraph>();
            foreach (var theme in themeVariantData)
            {
                // Groups with no variants contribute no graphs.
                if (theme.themeVariantData != null && theme.themeVariantData.Count > 0)
                {
                    dungeonThemeGraphs.AddRange(theme.GetAllThemeGraph());
                }
            }
            return dungeonThemeGraphs;
        }
    }
    [CreateAssetMenu(fileName = "_Variant_", menuName = "Map Generator Graph /Theme Variant Data")]
    public class ThemeVariantDataSO : ScriptableObject
    {
        public List<ThemeVariantDataByLevel> themeVariantDataByLevel;


        /// <summary>
        /// Rolls one weighted variant group among those matching the level; an empty result means
        /// no variant.
        /// </summary>
        public List<ThemeVariantData> GetThemeData(int level)
        {
            if (themeVariantDataByLevel == null || themeVariantDataByLevel.Count == 0) { return new List<ThemeVariantData>(); }

            List<ThemeVariantDataByLevel> value;
            // Overlapping windows all match, and their groups are pooled into one roll. For
            // example, level 3 matches both [0,5) and [2,10).
            value = themeVariantDataByLevel.FindAll(x => x.minLevel <= level && level < x.maxLevel);
            // When no window matches, the first level entry is used, so levels outside every
            // window still get a theme.
            if (value == null || value.Count == 0) { value = new List<ThemeVariantDataByLevel>() { themeVariantDataByLevel[0] }; }

            // A new seeded random on each call, so repeated calls may pick different groups.
            URandom uRandom = URandom.CreateSeeded();
            ChancefTable<ThemeVariantChance> chancefTable = new ChancefTable<ThemeVariantChance>();

            foreach (var item in value)
            {
                foreach (var theme in item.themeVariantData)
                {
                    // Zero or negative weights are skipped so they can never be rolled.
                    if (theme.chance <= 0)
                    {
                        continue;
                    }
                    chancefTable.AddRange(theme.chance, theme);
                }
            }

            // When every pooled group has a weight of zero or less, no roll happens and the caller
            // gets an empty list.
            if (chancefTable.ranges.Count > 0)
            {
                var themeRuleChance = chancefTable.RollWithinMaxRange(uRandom);
                // The returned list is the group's stored list itself, so changing it changes the
                // asset's data.
                return themeRuleChance.themeVariantData;
            }

            return new List<ThemeVariantData>();
        }

        public long CalculateMemoryData()
        {
            long memoryData = 0;
            return memoryData;
        }
        private int CalculateTextureSize(Texture texture)
        {
            int width = texture.width;
            int height = texture.height;
            TextureFormat format = (texture as Texture2D).format;
            return CalculateMemoryUtils.CalculateTextureMemorySize(width, height, format);
        }

        /// <summary>
        /// Graphs from every level window are returned together, with no filtering by level.
        /// </summary>
        public List<DungeonThemeGraph> GetAllThemeGraph()
        {
            List<DungeonThemeGraph> dungeonThemeGraphs = new List<DungeonThemeGraph>();
            if (themeVariantDataByLevel != null && themeVariantDataByLevel.Count > 0)
            {
                foreach (var theme in themeVariantDataByLevel)
                {
                    dungeonThemeGraphs.AddRange(theme.GetAllThemeGraph());
                }
            }
            return dungeonThemeGraphs;
        }
    }
}
