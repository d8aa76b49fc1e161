/*
 * A NodeCanvas condition that is true when the hero's distance to the boss lies strictly between
 * rangeMin and rangeMax. The boss is found on the agent at init and the hero position comes from
 * the shared character stat provider.
 */
using NodeCanvas.BehaviourTrees;
using NodeCanvas.Framework;
using UnityEngine;
using VContainer;

namespace NORDEVEX.VisualScripting
{
    public class CheckHeroInRange : ConditionTask
    {
        public BBParameter<float> rangeMin;
        public BBParameter<float> rangeMax;

        private BossControllerBase bossController;
        private ICharacterStatProvider characterStatProvider;
        protected override string OnInit()
        {
            bossController = agent.GetComponent<BossControllerBase>();
            if (!bossController)
            {
                Debug.Log("Check Hero In Range : bossController Null");
            }
            characterStatProvider = CoreLifetimeScope.SharedContainer.Resolve<ICharacterStatProvider>();
            return base.OnInit();
        }
        /// <summary>
        /// The check returns false until the boss reports IsReady. Both bounds are exclusive, so
        /// with 2 and 10 a distance of 5 passes while 2 or 10 fails.
        /// </summary>
        protected override bool OnCheck()
        {
            if (!bossController.IsReady)
            {
                return false;
            }
            var distanceBossAndPlayer = Vector3.Distance(characterStatProvider.HeroPosition, bossController.BossPosition);
            return distanceBossAndPlayer < rangeMax.value && distanceBossAndPlayer > rangeMin.value;
        }
    }
}
