/*
 * Refunds the dash cooldown when enemies die to critical hits, with its own cooldown between
 * refunds. The cooldown starts only after a refund succeeds, so a refused refund leaves the next
 * crit kill free to try again.
 */
using NORDEVEX.UI;
using UnityEngine;

namespace NORDEVEX
{
    [CreateAssetMenu(menuName = "Database/Stage/RefundDashWithCritKillRoutine")]
    public class RefundDashWithCritKillRoutine : ItemBehaviorRoutine
    {
        public float cooldownPeriod = 1f;
        public RefundActionType refundType;
        
        [System.NonSerialized]
        private float cooldownEndTime;

        public override void OnEnemiesKilled(ICharacterStatProvider statProvider, ICharacterActor characterActor, InstancedItem instancedItem, int critKillCount)
        {
            // Kills without any critical kill never trigger a refund.
            if (critKillCount > 0)
            {
                if (Time.time >= cooldownEndTime)
                {
                    bool refunded = characterActor.RefundActionCooldown(CharacterActionID.Dash, refundType);
                    if (refunded) cooldownEndTime = Time.time + cooldownPeriod;
                }
            }
        }

        public override string Description()
        {
            UITooltipStyleManifest tooltipManifest = Resources.Load<UITooltipStyleManifest>("Manifests/TooltipStyleManifest");
            if (tooltipManifest == null) return "";
            // The term's {0} receives the cooldown in seconds.
            var iInfo = TranslationUtil.GetTermTranslationSafe("BEHAVIOR_RefundDashWithCritKillCount").Replace("{0}", cooldownPeriod.ToString());
            isTranslate = true;
            return iInfo;
        }
    }
}
