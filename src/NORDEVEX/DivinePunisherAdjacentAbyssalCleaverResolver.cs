/*
 * Describes an effect tied to the Abyssal Cleaver weapon and adds no number itself. OnValidate
 * forces the inherited converter settings to neutral values, and Resolve returns zero.
 * GetDescription fills a translated template with the weapon name and the name of secondaryStatID.
 */
using NORDEVEX.UI;
using I2.Loc;
using UnityEngine;

namespace NORDEVEX
{
    [CreateAssetMenu(menuName = "Database/Resolver/DivinePunisherAdjacentAbyssalCleaverResolver")]
    public class DivinePunisherAdjacentAbyssalCleaverResolver : PowerUpConverter
    {
        /// <summary>
        /// Unity calls this in the editor when the asset is loaded or changed. Any edit to these
        /// inherited fields is therefore reset.
        /// </summary>
        new void OnValidate()
        {
            this.powerupStatID = PowerUpStatID.Undefined;
            this.itemStatID = ItemStatID.Undefined;
            this.secondaryValue = 0.0f;
            this.resolverRuntime = false;
            this.removeBonusValueWhenSold = false;
            this.isDamageBase = false;
        }

        public override float Resolve(ICharacterStatProvider statProvider, IHeroMovementProvider moveProvider, InstancedItem affectedInstancedItem, InstancedItem sourceInstancedItem)
        {
            return 0;
        }


        public override string GetDescription(PowerUpStatID powerUpStatID)
        {
            this.isTranslate = true;
            var manifest = Resources.Load<UITooltipStyleManifest>("Manifests/TooltipStyleManifest");
            if (manifest == null) return "";
            // The weapon term is fixed, so this resolver only ever names that one weapon.
            string weaponNameKey = TranslationUtil.GetTermTranslationSafe("Weapon_WP_U_AbyssalCleaver_Name");
            // OnValidate leaves secondaryStatID untouched, and it is the only setting that changes
            // which stat the text names.
            string powerUpNameKey = TranslationUtil.GetTermTranslationSafe(I2TermsUtility.GetPowerup(secondaryStatID.ToString()));
            string result = TranslationUtil.GetTermTranslationSafe("DynamicPowerUpResolver_DivinePunisherAdjacentAbyssalCleaver");
            string colorWeaponName = RGUtility.ColorToHex(manifest.colorTextStatValue);
            string colorPowerUpName = RGUtility.ColorToHex(manifest.colorTextStatBonus);
            // {1} and {2} receive the same colored stat name, so the template can mention it
            // twice. The weapon name uses the stat-value color and the stat name uses the bonus
            // color.
            return result.Replace("{0}", "<color=#"+ colorWeaponName + ">" + weaponNameKey + "</color>").Replace("{1}", "<color=#" + colorPowerUpName + ">" + powerUpNameKey + "</color>").Replace("{2}", "<color=#" + colorPowerUpName + ">" + powerUpNameKey + "</color>");
        }
    }
}
