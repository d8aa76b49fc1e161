/*
 * Behaviour-tree condition that passes when the agent's skill at the blackboard index reports that
 * it can execute.
 */
using NodeCanvas.Framework;
using ParadoxNotion.Design;

namespace NORDEVEX
{
    [Category("Skill System")]
    public class CanExecuteSkill : ConditionTask<ICaster>
    {
        public BBParameter<int> skillNumber;
        protected override bool OnCheck()
        {
            return agent.GetSkill(skillNumber.value).CanExecute();
        }
    }
}
