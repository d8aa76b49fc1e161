using System;
using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// How the hero's stat points turn into game values (each xxxIncrease is the worth of one
    /// point), their caps, and the tuning of gold, marked enemies, status effects and shields.
    /// </summary>
    [CreateAssetMenu(menuName = "Database/CharacterStatScalingConfig")]
    public class CharacterStatScalingConfig : ScriptableObject
    {
        [Serializable]
        public struct CurseStatusData
        {
            public float duration;
            public float slowValue;
            public float ratioDamageBase;
        }

        [Serializable]
        public struct FeastData
        {
            public float lowestMoveSpeedValue;
            public float ratioDamageTaken;
        }

        [Header("Stat points")]
        public float damageIncrease = 0.01f;
        public float strengthIncrease = 0.01f;
        public float dexterityIncrease = 0.01f;
        public float magicIncrease = 0.01f;
        public float critChanceIncrease = 0.01f;
        public float critModifierIncrease = 0.01f;
        public float lifeStealChanceIncrease = 0.01f;
        public float dodgeChanceIncrease = 0.01f;
        public float rangeIncrease = 1f;
        public float knockbackIncrease = 1f;
        public float areaOfEffectIncrease = 0.01f;
        public float experienceGainIncrease = 0.01f;
        // Recovery is HP per minute per point.
        public float regenIncrease = 1f;
        public float barrelIncrease = 1f;
        public float enemySpeedModifier = 0.01f;
        public float enemyAmountModifier = 0.01f;

        [Header("Caps")]
        public float maxDodgeChance = 0.6f;
        public float maxDodgeChanceFinal = 0.9f;
        public float heroScaleBiggerLimit = 2f;
        public float minAttackSpeed = 0.1f;
        public float minAttackSpeedForHyperFastWeapon = 0.05f;
        public float hyperFastWeaponSpeedThreshold = 0.2f;
        // Melee range above the threshold counts only by the upper scale.
        public float rangeRemapMeleeWeaponThreshold = 100f;
        public float rangeRemapMeleeWeaponUpperScale = 0.5f;
        // A negative percent: pierced hits lose at most this much damage.
        public float pierceDamageReduce = -50f;

        [Header("Armor")]
        // Armor points (x) to the fraction of damage removed (y).
        public AnimationCurve armorValueMapping = new AnimationCurve();

        [Header("Crit")]
        public float superCritChanceMultiplier = 1f;
        public float superCritModifierMultiplier = 1f;

        [Header("Gold and health")]
        public GoldGivingOnHit goldGivingOnHitConfig;
        public GoldGivingOnHit goldGivingWhenKillNormalEnemyConfig;
        public GoldGivingOnHit goldGivingWhenKillEliteEnemyConfig;
        // x gold (or price) is worth y health.
        public Vector2 goldToHpRatio;
        public Vector2 priceToHpRatio;
        public float limitHealthWhenPayHpToBuyItem = 1f;

        [Header("Status effects")]
        public MarkedEnemyConfig markedEnemyConfig;
        public CurseStatusData curseStatusData;
        public float lampStatusDuration;
        public PoisonCloudData poisonCloudData;
        public FeastData feastData;

        [Header("Shield")]
        public float shieldPowerupScale = 1f;
        public float minCooldownShield = 0.5f;
        public GrantShieldAtStartFloorConfig shieldStartFloorData;
        public List<ShieldValueConvertSelector> shieldValueConverts = new List<ShieldValueConvertSelector>();

        public float GetArmorValueMapping(int armor)
        {
            return armorValueMapping != null ? armorValueMapping.Evaluate(armor) : 0f;
        }

        /// <summary>
        /// The shield value of the range min..max that holds value; above every range, the value of
        /// the highest one; otherwise 0.
        /// </summary>
        public float FindMatchingShieldValueConvert(float value)
        {
            var result = 0f;
            var highestMax = float.MinValue;
            foreach (var selector in shieldValueConverts)
            {
                if (value >= selector.min && value <= selector.max)
                    return selector.shieldValue;

                if (value > selector.max && selector.max > highestMax)
                {
                    highestMax = selector.max;
                    result = selector.shieldValue;
                }
            }

            return result;
        }
    }
}
