/*
 * Action that waits for the selected skill's WanderingAfterComplete, in seconds of Time.time, and
 * then succeeds.
 */
using NodeCanvas.Framework;
using ParadoxNotion.Design;
using UnityEngine;

namespace NORDEVEX
{
    [Category("Skill System")]
    public class Wandering : ActionTask<ICaster>
    {  
        public BBParameter<int> skillNumber;

        private Skill skill;
        private float completeTime;
        
        protected override void OnExecute()
        {
            skill = agent.GetSkill(skillNumber.value);
            // The deadline is fixed when the action starts; Time.time follows the time scale, so a
            // slower scale stretches the wait.
            completeTime = Time.time + skill.WanderingAfterComplete;
        }

        protected override void OnUpdate()
        {
            if (Time.time < completeTime) return;
            EndAction(true);
        }

        protected override void OnStop(bool interrupted)
        {
            // An interruption ends the action as failed.
            if (interrupted)
            {
                EndAction(false);
            }
        }
    }
}
