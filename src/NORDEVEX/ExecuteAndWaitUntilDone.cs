/*
 * Action that starts the selected skill and keeps running until the skill stops executing, failing
 * at once if Execute returns false.
 */
using NodeCanvas.Framework;
using ParadoxNotion.Design;

namespace NORDEVEX
{
    [Category("Skill System")]
    public class ExecuteAndWaitUntilDone : ActionTask<ICaster>
    {
        public BBParameter<int> skillNumber;

        private Skill skill;
        protected override void OnExecute()
        {
            skill = agent.GetSkill(skillNumber.value);
            var executed = skill.Execute();

            if (!executed)
            {
                EndAction(false);
            }
        }

        /// <summary>
        /// Polled each frame; succeeds once IsExecuting returns false.
        /// </summary>
        protected override void OnUpdate()
        {
            if (!skill.IsExecuting())
            {
                EndAction(true);
            }
        }

        protected override void OnStop(bool interrupted)
        {
            // Only an interruption stops the skill; a normal end leaves it as it is.
            if (interrupted)
            {
                skill.Stop();
                EndAction(false);
            }
        }
    }
}
