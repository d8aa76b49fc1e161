/*
 * Item routine asset that, when the character blocks damage with a flagged weapon item, adds a
 * configured stat change through the debuff manager and builds a coloured tooltip line for that
 * change.
 */
using System;
using UnityEngine;
using NORDEVEX;
using NORDEVEX.UI;

namespace NORDEVEX
{
    [CreateAssetMenu(menuName = "Database/Stage/CharacterBlockDamage")]
    public class CharacterBlockDamage : ItemBehaviorRoutine
    {
        public PowerUpStatID powerUpStatID;
        public float value;
        public string description;
        public bool isUpdateOnCooldownShield = false;
        public override void OnBlockDamage(ICharacterStatProvider statProvider, IWeaponStatProvider weaponStatProvider, ICharacterActor characterActor, InstancedItem instancedItem)
        {
            // Only weapon items with the flag set act; any other item blocks with no effect.
            if (instancedItem.ItemData is InventoryWeaponData weaponData &&isUpdateOnCooldownShield)
            {
                // The weapon's shield cooldown for this rarity and instance is passed as the span
                // for the stat change.
                characterActor.DebuffManager.AddDebuffDuringCooldown(new Powerup{ powerupStatID = powerUpStatID, value = value }, weaponStatProvider.GetWeaponCooldownShield(weaponData, instancedItem.Rarity, instancedItem), instancedItem);
            }
        }
        public override string Description()
        {
            var tooltipStyle = Resources.Load<UITooltipStyleManifest>("Manifests/TooltipStyleManifest");
            // Without the style manifest the raw description field is returned and isTranslate is
            // left as it was.
            if (tooltipStyle == null) return description;
            // Zero counts as negative and gets the negative colour; only positive values get a
            // plus sign.
            Color usingColor = value > 0 ? tooltipStyle.colorTextStatBonus : tooltipStyle.colorPanelTextStatValueNegative;
            var statStr = TranslationUtil.GetTermTranslationSafe(global::I2TermsUtility.GetPowerup(powerUpStatID.ToString()));
            // True only for stats whose suffix is a percent sign; it gates the scaling below, and
            // the suffix is still appended either way.
            bool removeSuffix = Powerup.GetSuffix(powerUpStatID) == "%";
            isTranslate = true;
            // Percent stats below magnitude 1 are shown scaled by 100; e.g. 0.15 shows as 15%.
            return TranslationUtil.GetTermTranslationSafe("BEHAVIOR_CharacterBlockDamage").Replace("{0}", $"<color=#{(global::RGUtility.ColorToHex(usingColor))}>{(value > 0 ? "+" : "")}{(Mathf.Abs(value) < 1 && removeSuffix ? Mathf.RoundToInt(value * 100) : value)}{Powerup.GetSuffix(powerUpStatID)} {statStr}</color>");
        }
    }
}
