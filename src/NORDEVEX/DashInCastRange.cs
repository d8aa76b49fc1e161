/*
 * Condition that, if the caster owns an FBS_Dash skill, aims that dash toward the selected skill's
 * cast range and clears its cooldown, then always passes; without a dash it always fails.
 */
using NodeCanvas.Framework;
using ParadoxNotion.Design;

namespace NORDEVEX
{
    [Category("Skill System")]
    public class DashInCastRange : ConditionTask<ICaster>
    {
        public BBParameter<int> skillNumber;
        public BBParameter<int> dashSkillNumber;

        private Skill skill;
        private FBS_Dash dash;

        private bool casterHasDash;

        /// <summary>
        /// Runs once at init: keeps the first FBS_Dash in skill order and writes its index to
        /// dashSkillNumber on the blackboard.
        /// </summary>
        protected override string OnInit() 
        {
            for (var i = 0; i < agent.SkillCount; i++)
            {
                if (agent.GetSkill(i) is FBS_Dash)
                {
                    dashSkillNumber.value = i;
                    dash = agent.GetSkill(i) as FBS_Dash;
                    casterHasDash = true;
                    break;
                }
            }
            return base.OnInit();
        }

        protected override bool OnCheck()
        {
            if (!casterHasDash) return false;
            
            skill = agent.GetSkill(skillNumber.value);
            // Aiming and cooldown removal happen on every check, so each evaluation prepares the
            // dash again.
            dash.AimTargetForCastRange(skill.CastRange);
            dash.RemoveCooldown();
            return true;
        }
    }
}
