using System;
using System.Collections.Generic;

namespace NORDEVEX
{
    /// <summary>
    /// A weapon's damage for one tier: a base value plus the shares of melee, projectile and magic
    /// power added on top, and optional scaling by other stats.
    /// </summary>
    [Serializable]
    public class TieredDamage
    {
        public ItemRarity tier;
        public float baseDamage;
        public float strengthScale;
        public float dexterityScale;
        public float magicScale;
        public List<AdditionalScaleTieredDamage> additionalScaleList = new List<AdditionalScaleTieredDamage>();

        public bool HasAdditionalScale => additionalScaleList != null && additionalScaleList.Count > 0;

        public TieredDamage Clone()
        {
            var clone = (TieredDamage)MemberwiseClone();
            clone.additionalScaleList = additionalScaleList != null ? new List<AdditionalScaleTieredDamage>(additionalScaleList) : null;
            return clone;
        }

        public CompactTieredDamage CloneMinimal()
        {
            return new CompactTieredDamage
            {
                strengthScale = strengthScale,
                magicScale = magicScale,
                dexterityScale = dexterityScale
            };
        }
    }
}
