/*
 * Converts one damage scaling term of a weapon into another term, for example strength scaling
 * into magic scaling, and describes the change in localized text. Resolve returns 0, so the effect
 * is read through ResolverTieredDamage. That method gets the weapon's tiered damage for its rarity
 * from the character stat provider in the shared container. It scales the source term by value and
 * writes the result into the target term of a new TieredDamage. GetDescription translates both
 * terms through GetKeyPowerupWithScalingType and marks the text as translated.
 */
using UnityEngine;
using VContainer;

namespace NORDEVEX
{
    [CreateAssetMenuAttribute(menuName = "Database/Resolver/DynamicAddTieredDamage")]
    public class DynamicAddTieredDamageResolver : DynamicPowerUpResolver
    {
        /// <summary>
        /// Source term read in ResolverTieredDamage; a type that matches none of the three cases
        /// gives 0.
        /// </summary>
        public ScalingType fromScalingType;
        /// <summary>
        /// Target term written; when it equals the source, the scaled term is simply moved onto
        /// itself.
        /// </summary>
        public ScalingType toScalingType;
        public string description;
        /// <summary>
        /// Contributes no stat amount.
        /// </summary>
        public override float Resolve(ICharacterStatProvider statProvider, IHeroMovementProvider moveProvider, InstancedItem affectedInstancedItem, InstancedItem sourceInstancedItem)
        {
            return 0;
        }

        /// <summary>
        /// Moves one scaling term of the weapon's tiered damage into another: strength scale 2 at
        /// value 0.5 yields magic scale 1 with the other terms 0.
        /// </summary>
        public TieredDamage ResolverTieredDamage(InstancedItem affectedInstancedItem, InstancedItem sourceInstancedItem)
        {
            // Non-weapon items get an empty TieredDamage.
            if (affectedInstancedItem.ItemData is InventoryWeaponData weaponData)
            {
                // Tiered damage comes from the shared container's stat provider, not from a
                // passed-in provider.
                TieredDamage tieredDamage = CoreLifetimeScope.SharedContainer.Resolve<ICharacterStatProvider>().GetTieredDamage(weaponData.damage, affectedInstancedItem.Rarity, 1f);
                // Stays 0 when fromScalingType matches no case, giving an all-zero result.
                float v = 0f;

                switch (fromScalingType)
                {
                    case ScalingType.StrengthScale:
                        v = tieredDamage.strengthScale * value;
                        break;
                    case ScalingType.MagicScale:
                        v = tieredDamage.magicScale * value;
                        break;
                    case ScalingType.DexterityScale:
                        v = tieredDamage.dexterityScale * value;
                        break;
                }

                // Only the target term is set, so the result holds just the converted amount, not
                // the weapon's remaining scaling.
                TieredDamage result = new TieredDamage();
                switch (toScalingType)
                {
                    case ScalingType.StrengthScale:
                        result.strengthScale = v;
                        break;
                    case ScalingType.MagicScale:
                        result.magicScale = v;
                        break;
                    case ScalingType.DexterityScale:
                        result.dexterityScale = v;
                        break;
                }
                return result;
            }
            // A non-weapon item returns the same empty TieredDamage.
            return new TieredDamage();
        }

        public override string GetDescription(PowerUpStatID powerUpStatID = PowerUpStatID.Undefined)
        {
            // The format receives the target stat with its amount in {0} and the source stat in
            // {1}.
            string result = TranslationUtil.GetTermTranslationSafe("DynamicAddTieredDamageResolver");

            string fromKey = GetKeyPowerupWithScalingType(fromScalingType);
            string toKey = GetKeyPowerupWithScalingType(toScalingType);
            string fromKeyTranslate = TranslationUtil.GetTermTranslationSafe(fromKey);
            string toKeyTranslate = TranslationUtil.GetTermTranslationSafe(toKey);
            this.isTranslate = true;
            // Values above 1 are shown as given; otherwise as a rounded percent, so 0.35 reads
            // 35%.
            return result.Replace("{0}", $"{toKeyTranslate} = {(value > 1f ? value : Mathf.RoundToInt(value * 100))}%").Replace("{1}", fromKeyTranslate);
        }

        /// <summary>
        /// Magic scale maps to the Skill stat term; unknown types return an empty key.
        /// </summary>
        private string GetKeyPowerupWithScalingType(ScalingType type)
        {
            string k = "";
            switch (type)
            {
                case ScalingType.StrengthScale:
                    return I2TermsUtility.GetPowerup(PowerUpStatID.Strength.ToString());
                case ScalingType.MagicScale:
                    return I2TermsUtility.GetPowerup(PowerUpStatID.Skill.ToString());
                case ScalingType.DexterityScale:
                    return I2TermsUtility.GetPowerup(PowerUpStatID.Dexterity.ToString());
            }
            return k;
        }
    }
}
