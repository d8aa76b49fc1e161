/*
 * Condition that calls Execute on the selected skill, so evaluating it also starts the skill; it
 * passes when Execute returns true.
 */
using NodeCanvas.Framework;
using ParadoxNotion.Design;

namespace NORDEVEX
{
    [Category("Skill System")]
    public class ExecuteSkill : ConditionTask<ICaster>
    {
        public BBParameter<int> skillNumber;
        protected override bool OnCheck()
        {
            return agent.GetSkill(skillNumber.value).Execute();
        }
    }
}
