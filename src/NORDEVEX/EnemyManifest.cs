using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// Every enemy kind of the game (loaded as Manifests/EnemyDataManifest).
    /// </summary>
    [CreateAssetMenu(menuName = "Database/EnemyManifest")]
    public class EnemyManifest : ScriptableObject
    {
        public List<EnemyData> list = new List<EnemyData>();

        /// <summary>
        /// The first entry with a matching enemyID; null when there is none.
        /// </summary>
        public EnemyData GetData(EnemyID enemyID)
        {
            return list.Find(x => x != null && x.enemyID == enemyID);
        }

        public List<EnemyID> GetAllEnemyIDs()
        {
            var ids = new List<EnemyID>();
            foreach (var data in list)
            {
                if (data != null) ids.Add(data.enemyID);
            }
            return ids;
        }
    }
}
