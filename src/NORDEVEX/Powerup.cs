using System;

namespace NORDEVEX
{
    /// <summary>
    /// A bonus to one character stat. A class, so two equal bonuses stay two entries when used as
    /// dictionary keys. The statics tell how a stat is displayed: stats counted in percent points
    /// (damage, attack speed, chances ...) carry a "%" suffix, flat stats none.
    /// </summary>
    [Serializable]
    public class Powerup
    {
        public PowerUpStatID powerupStatID;
        public float value;

        public override string ToString()
        {
            return $"{powerupStatID} {value}";
        }

        public static StatDisplayMode GetDisplayMode(PowerUpStatID statID)
        {
            switch (statID.ToString())
            {
                case "Damage":
                case "AttackSpeed":
                case "MoveSpeed":
                case "CritChance":
                case "DodgeChance":
                case "LifeSteal":
                case "ResourceGain":
                case "ExperienceGain":
                case "ItemPrice":
                case "EnemySpeed":
                case "EnemyAmount":
                case "AreaOfEffect":
                case "ConsumableItemsPrice":
                case "ChanceGivingGoldOnHit":
                case "Bigger":
                case "PierceDamage":
                case "MaxDodgeBonus":
                case "DamagePercentage":
                case "HealthPercentage":
                case "MaterialDropChance":
                case "DamagedPercentDynamic":
                case "DamageRatioBonusRuntime":
                case "AttackSpeedBonusRuntime":
                    return StatDisplayMode.StatWithSuffixPercent;
                case "CritModifier":
                    return StatDisplayMode.StatWithSuffixPercentAndFixedPrecision;
                default:
                    return StatDisplayMode.Float;
            }
        }

        public static StatDisplayMode GetDisplayMode(ItemStatID statID)
        {
            var name = statID.ToString();
            if (name.Contains("Chance") || name.Contains("Chang") || name.Contains("Percent"))
            {
                return StatDisplayMode.StatWithSuffixPercentAndFixedPrecision;
            }

            switch (name)
            {
                case "Damage":
                case "AttackSpeed":
                case "AttackSpeedBonus":
                case "CritModifier":
                case "LifeSteal":
                case "DamageBonus":
                case "DamageReduced":
                case "PierceDamage":
                case "SecondaryDamageModifier":
                case "AreaOfEffect":
                case "AreaOfEffectModifier":
                case "BounceDamageLoss":
                case "MoveSpeedReduced":
                    return StatDisplayMode.StatWithSuffixPercentAndFixedPrecision;
                default:
                    return StatDisplayMode.Float;
            }
        }

        static bool IsPercent(StatDisplayMode mode)
        {
            return mode == StatDisplayMode.StatWithSuffixPercent || mode == StatDisplayMode.StatWithSuffixPercentAndFixedPrecision;
        }

        // isDamageBase: the value is a weapon's base damage, a flat amount, so damage gets no "%".
        public static string GetSuffix(PowerUpStatID statID, bool isDamageBase = false)
        {
            if (isDamageBase && statID == PowerUpStatID.Damage) return "";
            return IsPercent(GetDisplayMode(statID)) ? "%" : "";
        }

        public static string GetSuffix(ItemStatID statID, bool isDamageBase = false)
        {
            if (isDamageBase && statID == ItemStatID.Damage) return "";
            return IsPercent(GetDisplayMode(statID)) ? "%" : "";
        }

        // The suffix of a character perk's fixed stat bonus.
        public static string GetPowerUpStaticSuffix(PowerUpStatID statID)
        {
            return GetSuffix(statID);
        }

        // Stats where a rise is bad for the hero, so their colours swap.
        public static bool IsUseReverseColor(PowerUpStatID statID)
        {
            switch (statID)
            {
                case PowerUpStatID.ItemPrice:
                case PowerUpStatID.ConsumableItemsPrice:
                case PowerUpStatID.EnemySpeed:
                case PowerUpStatID.EnemyAmount:
                case PowerUpStatID.DashCooldown:
                    return true;
                default:
                    return false;
            }
        }
    }
}
