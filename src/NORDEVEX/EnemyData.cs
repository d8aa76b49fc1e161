using Unity.Mathematics;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// One enemy kind: its id, its place in the wave generator's meta types and tiers, and its
    /// animation states (null for enemies without a frame animator). score is the power one unit
    /// is worth to the wave generator at base stats.
    /// </summary>
    [CreateAssetMenu(menuName = "Database/EnemyData")]
    public class EnemyData : ScriptableObject
    {
        public EnemyID enemyID;
        public EnemyMetaType metaType;
        public int metaTier;
        public EnemyAnimationData animationData;
        public float score = 1f;

        /// <summary>
        /// The score under the floor's (speed, health, damage) modifiers, each a fraction added to 1.
        /// </summary>
        public float CalcScore(float3 statMod)
        {
            return score * (1f + statMod.x) * (1f + statMod.y) * (1f + statMod.z);
        }
    }
}
