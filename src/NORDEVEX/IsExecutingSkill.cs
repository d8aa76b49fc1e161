/*
 * Condition that passes while the skill at the blackboard index reports that it is executing.
 */
using NodeCanvas.Framework;
using ParadoxNotion.Design;

namespace NORDEVEX
{
    [Category("Skill System")]
    public class IsExecutingSkill : ConditionTask<ICaster>
    {
        public BBParameter<int> skillNumber;
        protected override bool OnCheck()
        {
            return agent.GetSkill(skillNumber.value).IsExecuting();
        }
    }
}
