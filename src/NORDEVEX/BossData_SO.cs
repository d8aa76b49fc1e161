/*
 * Holds boss tuning assets. An empty ScriptableObject base is held by controllers and cast to a
 * concrete type. A level-10 boss keeps plain per-skill numbers, and a final boss looks up its
 * skill settings per difficulty. FinalBossData keeps a list of difficulty and config pairs, and
 * GetSkillConfigByDifficult resolves one FinalBoss_SwordWeapon_SkillConfig asset from it, which
 * groups damage scaling, chances, ranges, timings and per-attack data.
 */
using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// Carries no fields; callers such as the charge attack task cast it to the concrete boss type
    /// they expect, and a cast to the wrong type throws.
    /// </summary>
    public class BossData_SO : ScriptableObject
    {
        
    }

    [CreateAssetMenu(menuName = "Database/BossData/BossLevel10Data")]
    public class BossLevel10Data : BossData_SO
    {
        [Header("Set Chance Attack Skill")]
        public float chanceAttackMelee;
        public float chanceAttackCharge, chanceAttackRanged;
        [Header("Set Range Attack Skill")]
        public float attackMeleeRangeMin;
        public float attackMeleeRangeMax, attackChargeRangeMin, attackChargeRangeMax, attackRangedRangeMin, attackRangedRangeMax;
        [Header("Set Time Wait After Attack")]
        public float timeAfterAttackMelee;
        public float timeAfterAttackCharge, timeAfterAttackRanged;
        [Header("Skill Attack Charge")]
        public float durationCharge;
        /// <summary>
        /// AttackCharge packs these into its ability parameter as (speedWhileCharge, 0,
        /// angleRangeCanAttack, hitDistanceWhileCharge), and durationCharge becomes the ability
        /// duration.
        /// </summary>
        public float speedWhileCharge, angleRangeCanAttack, hitDistanceWhileCharge;
        [Header("Skill Attack Ranged")] 
        public List<AttackRangedPattern> attackRangedPatterns;
        [Header("Test Skill")] 
        public bool testBossAttackRangedRandomPattern;
    }
    
    [CreateAssetMenu(menuName = "Database/BossData/FinalBossData")]
    public class FinalBossData : BossData_SO
    {
        [Header("Attack Set")] public AttackSetData attackSetData;
        [Header("Audio Bundle")]
        public FinalBossSwordAudioBundle audioBundle;
        
        [Header("Skill Config By Difficult")]
        public List<SkillConfigByDifficult> skillConfig;

        public FinalBoss_SwordWeapon_SkillConfig GetSkillConfigByDifficult(DifficultyID difficultyID)
        {
            // Returns the first entry whose difficulty matches and whose config is assigned;
            // otherwise it falls back to the last entry, whose config may itself be null. With two
            // entries for difficulties A and B and a third difficulty requested, B's config is
            // returned; an empty list returns null.
            if (skillConfig.Count > 0)
            {
                var index = skillConfig.FindIndex(config => config.difficultyID == difficultyID && config.configData != null);
                if (index != -1)
                {
                    return skillConfig[index].configData;
                }
                else
                {
                    return skillConfig[skillConfig.Count - 1].configData;
                }
            }
            return null;
        }
        
        /// <summary>
        /// Hidden from the inspector but still a public serialized field; it starts false.
        /// </summary>
        [HideInInspector] public bool usePhase2 = false;
        [Header("Phase 2")] public Phase2Data phase2Setup;
    }
    
    [CreateAssetMenu(menuName = "Database/BossData/FinalBossData/FinalBossSkillConfig", fileName = "FinalBoss_SwordWeapon_SkillConfig_Difficult")]
    public class FinalBoss_SwordWeapon_SkillConfig : ScriptableObject
    {
        [Header("Set Skill Damage Scaling")]
        public SkillDamageScaling skillDamageScaling;
        [Header("Set Chance Attack Skill")]
        public ChanceAttackSkill chanceAttackSkill;
        [Header("Set Range Attack Skill")]
        public RangeAttackSkill rangeAttackSkill;
        [Header("Set Time Attack Skill")]
        public TimeAttackSkill timeAttackSkill;
        [Tooltip("Min Duration Of Each Skill")] public TimeAttackSkill timeAttackSkillDefault;
        
        [Header("Setup Dash")]
        public DashData dashData;

        [Header("Setup Attack 1: Sword Thrust")] 
        public FinalBossSwordAttack1Data attack1Data;
        
        [Header("Setup Attack 2: Sword Wave")] 
        public FinalBossSwordAttack2Data attack2Data;
        
        [Header("Setup Attack 3: Gyrate Sword")] 
        public FinalBossSwordAttack3Data attack3Data;
        
        [Header("Setup Attack 4: Charge Forward")] 
        public FinalBossSwordAttack4Data attack4Data;
        
        /// <summary>
        /// Overwrites the default minimum durations with the current skill times.
        /// </summary>
        private void CopyTimeAttackToDefault()
        {
            timeAttackSkillDefault = timeAttackSkill;
        }
    }
}
