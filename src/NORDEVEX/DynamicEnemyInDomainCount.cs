/*
 * Scales a bonus by the number of enemies inside an assigned holy relic domain routine. Resolve
 * divides that count by the group size enemyCount and multiplies by value. The tooltip states the
 * amount granted per group of enemyCount enemies.
 */
using NORDEVEX.UI;
using UnityEngine;
namespace NORDEVEX
{
    [CreateAssetMenu(menuName = "Database/Resolver/DynamicEnemyInDomainCount")]
    public class DynamicEnemyInDomainCount : DynamicPowerUpResolver
    {
        [SerializeField] private HolyRelicDomainRoutine areaRoutine;
        [SerializeField] private int enemyCount;
        /// <summary>
        /// Exposes the assigned domain routine typed as ItemBehaviorRoutine.
        /// </summary>
        public ItemBehaviorRoutine ItemBehaviorRoutine => areaRoutine;
        public override float Resolve(ICharacterStatProvider statProvider, IHeroMovementProvider moveProvider, InstancedItem affectedInstancedItem, InstancedItem sourceInstancedItem)
        {
            return areaRoutine.EnemyInDomainCount / enemyCount * value;
        }
        public override string GetDescription(PowerUpStatID powerUpStatID)
        {
            var manifest = Resources.Load<UITooltipStyleManifest>("Manifests/TooltipStyleManifest");
            if (manifest == null) return "";
            this.isTranslate = true;
            string format = TranslationUtil.GetTermTranslationSafe("DynamicStatConverter_DomainEnemyCount");
            string statKey = TranslationUtil.GetTermTranslationSafe(I2TermsUtility.GetPowerup(powerupStatID.ToString()));
            // The sign is written explicitly and the magnitude comes from Mathf.Abs, so -5 prints
            // as -5% rather than --5%. Zero counts as positive.
            char prefix = value >= 0 ? '+' : '-';
            string s_value = $"<color=#{RGUtility.ColorToHex(manifest.colorTextStatBonus)}>{prefix}{Mathf.Abs(value)}%</color> {statKey}";
            // string.Format fills {0} in the translated template with the colored amount and {1}
            // with the group size. Any other brace in the template makes it throw a
            // FormatException.
            return string.Format(format, s_value, enemyCount);
        }
    }
}
