using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// One enemy kind: its id, its place in the wave generator's meta types and tiers, and its
    /// animation states (null for enemies without a frame animator).
    /// </summary>
    [CreateAssetMenu(menuName = "Database/EnemyData")]
    public class EnemyData : ScriptableObject
    {
        public EnemyID enemyID;
        public EnemyMetaType metaType;
        public int metaTier;
        public EnemyAnimationData animationData;
    }
}
