/*
 * Action that starts the agent's laugh on execute and stops it whenever the action stops, finished
 * or interrupted.
 */
using NodeCanvas.Framework;

namespace NORDEVEX
{
    public class DoBossLaugh : ActionTask<FinalBossLaugh>
    {
        protected override void OnExecute()
        {
            agent.DoLaugh();
        }
        
        protected override void OnStop(bool interrupted)
        {
            agent.StopLaugh();
        }   
    }
}
