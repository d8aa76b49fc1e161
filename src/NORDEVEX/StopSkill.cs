/*
 * Action that stops the skill at the blackboard index and succeeds in the same call.
 */
using NodeCanvas.Framework;
using ParadoxNotion.Design;

namespace NORDEVEX
{
    [Category("Skill System")]
    public class StopSkill : ActionTask<ICaster>
    {
        public BBParameter<int> skillNumber;

        protected override void OnExecute()
        {
            agent.GetSkill(skillNumber.value).Stop();
            EndAction(true);
        }
    }
}
