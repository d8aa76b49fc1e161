/*
 * Condition that reports the hero's dead state, reading IsHeroDead from CharacterManager.Instance,
 * which is cached once in OnInit.
 */
using NodeCanvas.Framework;

namespace NORDEVEX
{
    public class CheckHeroDead : ConditionTask
    {
        private IHeroSystemStat cacheManager;
        
        protected override string OnInit()
        {
            cacheManager = CharacterManager.Instance;
            return null;
        }

        protected override bool OnCheck()
        {
            return cacheManager.IsHeroDead;
        }
    }
}
