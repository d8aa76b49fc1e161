/*
 * Holds per-boss asset settings: whether the tree drives the boss and which skills it has, each
 * paired with a tiered chance. The two getters project the same list in the same order, so skill
 * data and chances stay aligned by index.
 */
using System.Collections.Generic;
using System.Linq;
using NodeCanvas.BehaviourTrees;
using UnityEngine;

namespace NORDEVEX
{
    [CreateAssetMenu(menuName = "Database/Boss/Boss Data")]
    public class BossData : ScriptableObject
    {
        public bool endLevelWhenDie;
        public bool isControlByTree;
        public BehaviourTree controlTree;
        public List<SkillExecuteChance> skills;

        public List<SkillData> GetSkillDataList()
        {
            return skills.Select(skill => skill.data).ToList();
        }

        public List<float> GetSkillChanceList(int tier)
        {
            // A chance with no value for the tier falls back to 0f.
            return skills.Select(skill => Skill.GetTieredValue(skill.chance, tier, 0f)).ToList();
        }
    }
}
