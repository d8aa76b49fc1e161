/*
 * Holds the tuning data for enemy wave generation as an editable asset: manifests, wave templates,
 * tier floor ranges, boss, elite, staged, scripted and themed enemy lists, and the burst interval
 * range. Its two filter methods apply the per-difficulty selector, so callers can restrict enemies
 * either as manifest data or as lists of IDs.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace NORDEVEX
{
    [CreateAssetMenu(menuName = "Database/WaveGenerationProfile")]
    public class WaveGenerationProfile : ScriptableObject
    {
        /// <summary>
        /// Gives a meta tier an inclusive floor range; an enemy whose tier has no selector is never
        /// picked by level.
        /// </summary>
        [System.Serializable]
        public class TierSelector
        {
            public int tier;
            public int floorMin;
            public int floorMax;
        }

        [System.Serializable]
        public class MapThemeEnemies
        {
            public ThemeType themeType;
            public EnemyID enemyID;
            public bool isElite;
        }
        
        public EnemyManifest enemyManifest;
        public LevelDataManifest levelDataManifest;
        public List<WaveTemplate> waveTemplates;
        public List<TierSelector> tierSelectors;
        public float prespawnEnemyChance;
        public EnemyID fallbackEnemyID;
        public List<EnemyID> miniBossIDs;
        public List<EnemyID> finalBossIDs;
        public List<EnemyID> eliteIDs;
        public List<EnemyID> eliteStagedIDs;

        public List<MapThemeEnemies> mapThemeEnemies;
        public DefaultEliteModifier defaultEliteModifier;
        
        public List<EnemyID> scriptedIDs;

        /// <summary>
        /// Burst intervals are drawn between x and y; the default of (1, 1) yields a fixed
        /// one-second interval.
        /// </summary>
        public Vector2 burstIntervalRange = Vector2.one;

        /// <summary>
        /// All keeps every enemy, Only keeps just the listed ones, and EverythingExcepts drops the
        /// listed ones.
        /// </summary>
        public enum SelectorMode
        {
            All,
            EverythingExcepts,
            Only,
        }

        [System.Serializable]
        public class EnemyDifficultySelector
        {
            public DifficultyID difficulty;
            public SelectorMode selectorMode;
            public List<EnemyID> enemies;
        }

        public List<EnemyDifficultySelector> enemyByDifficulties;

        /// <summary>
        /// With no selector for the difficulty, the whole manifest list is returned. The Only and
        /// EverythingExcepts branches return deferred Where queries that read selector.enemies when
        /// enumerated, not when this returns.
        /// </summary>
        public IEnumerable<EnemyData> GetEnemiesByDifficulty(DifficultyID difficultyID)
        {
            var selector = enemyByDifficulties.Find(x => x.difficulty == difficultyID);

            if (selector == null)
                return enemyManifest.list;

            switch (selector.selectorMode)
            {
                case SelectorMode.All:              return enemyManifest.list;
                case SelectorMode.Only:             return enemyManifest.list.Where(x => selector.enemies.Contains(x.enemyID));
                case SelectorMode.EverythingExcepts:return enemyManifest.list.Where(x => !selector.enemies.Contains(x.enemyID));
            }

            return enemyManifest.list;
        }

        /// <summary>
        /// Applies the same selector rules to a list of IDs and always returns a new list, so
        /// callers may add to the result without touching the source. For example, Only with [A]
        /// over [A, B] returns [A].
        /// </summary>
        public List<EnemyID> FilterByDifficulty(List<EnemyID> source, DifficultyID difficultyID)
        {
            var resultList = new List<EnemyID>();
            var selector = enemyByDifficulties.Find(x => x.difficulty == difficultyID);
            if (selector == null)
            {
                resultList.AddRange(source);
                return resultList;
            }

            foreach (var entry in source)
            {
                var isFiltered = true;
                switch (selector.selectorMode)
                {
                    case SelectorMode.All:              isFiltered = true;break;
                    case SelectorMode.Only:             isFiltered = selector.enemies.Contains(entry);break;
                    case SelectorMode.EverythingExcepts:isFiltered = !selector.enemies.Contains(entry);break;
                    default:                            isFiltered = false;break;
                }
                if (isFiltered)
                    resultList.Add(entry);
            }
            return resultList;
        }

        /// <summary>
        /// Materializes the deferred difficulty query into a list.
        /// </summary>
        List<EnemyData> InspectEnemies(DifficultyID difficultyID)
        {
            var result = GetEnemiesByDifficulty(difficultyID);
            return result.ToList();
        }
    }
}
