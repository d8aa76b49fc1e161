using I2.Loc;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// One difficulty: its modifiers as fractions (0.25 is +25%), what it adds to the run and the
    /// materials paid for completing a run on it.
    /// </summary>
    [CreateAssetMenu(menuName = "Database/DifficultyModifierData")]
    public class DifficultyModifierData : ScriptableObject
    {
        public DifficultyID difficultyID;
        public Color color = Color.white;
        public GlobalGameData completionReward = new GlobalGameData();

        [Header("Enemies")]
        public float enemyDamageModifier;
        public float enemyHealthModifier;
        public float enemySpeedModifier;
        public float enemyAmountModifier;
        public bool NewElitesAppearModifier;
        public bool NewEnemiesAppearModifier;

        [Header("Boss")]
        public float bossDamageModifier;
        public float bossHealthModifier;
        public float bossSpeedModifier;
        public bool isFinalBoss;

        [Header("Rewards")]
        public float goldGainModifier;
        public float experienceGainModifier;

        // The translated name; the id itself while the term is missing.
        public string NameUI
        {
            get
            {
                var name = LocalizationManager.GetTermTranslation($"UI_Difficulty_Data_{difficultyID}_Name");
                return string.IsNullOrEmpty(name) ? difficultyID.ToString() : name;
            }
        }
    }
}
