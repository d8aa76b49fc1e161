/*
 * A designer-made asset, created from the Skill Data menu entry, that holds per-skill tuning lists
 * and the Skill prefab they belong to.
 */
using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    [CreateAssetMenu(menuName = "Database/Skill/Skill Data")]
    public class SkillData : ScriptableObject
    {
        public List<DValue<float>> damageScaling;
        public List<DValue<float>> cooldown;
        public List<DValue<float>> wanderingAfterComplete;
        public List<DValue<Vector2>> castRange;
        public Skill prefab;
    }
}
