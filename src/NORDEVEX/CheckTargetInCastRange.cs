/*
 * Condition that passes when the distance from the caster's position to its target lies within the
 * selected skill's cast range.
 */
using NodeCanvas.Framework;
using ParadoxNotion.Design;
using UnityEngine;

namespace NORDEVEX
{
    [Category("Skill System")]
    public class CheckTargetInCastRange : ConditionTask<ICaster>
    {
        public BBParameter<int> skillNumber;
        private Skill skill;

        [CasterProvider]
        private ITransformProvider _transformProvider;

        [CasterProvider]
        private ITargetProvider _targetProvider;
        
        protected override string OnInit()
        {
            // Fills the [CasterProvider] fields from the agent; OnCheck reads both, so this has to
            // run first.
            this.InjectCasterProviderFrom(agent);
            return base.OnInit();
        }

        protected override bool OnCheck()
        {
            skill = agent.GetSkill(skillNumber.value);
            var distance = (_transformProvider.Position - _targetProvider.GetTargetPosition()).magnitude;
            var range = skill.CastRange;
            // x is the minimum and y the maximum, both inclusive; range (2, 5) passes distances
            // from 2 through 5.
            return range.x <= distance && distance <= range.y;
        }
    }
}
