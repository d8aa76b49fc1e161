/*
 * Declares an internal enum of named keys with no explicit values, so each key's number is its
 * position in the list.
 */
using Unity.Entities;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// Internal keys. The prefix groups each key by category.
    /// </summary>
    enum TypeKeyDescription
    {
        /// <summary>
        /// As the first member, RULE_ItemPowerUp has the value 0, which is also the default of any
        /// unset field of this type.
        /// </summary>
        RULE_ItemPowerUp,
        RULE_PowerUp,

        STAT_DamageBonusPerKill,
        STAT_AttackSpeedBonusPerKill,

        ITEM_KillCountEnemy,
        ITEM_KillCountAttackSpeed,

        POWERUP_Piece,

        SECONDARY_AttackSpeed,
        SECONDARY_ProcChance,
        SECONDARY_BounceChance,
        SECONDARY_BonusAttackSpeed,
        SECONDARY_BonusDamage,
        SECONDARY_ProcDuration,
        SECONDARY_ProcAmount,
        SECONDARY_SecondaryDamageModifier,
        SECONDARY_SecondaryDamage,
        SECONDARY_PierceDamageLossFixed,
        SECONDARY_PierceDamage,

        ICON_MagicPower,
        ICON_MeleePower,
        ICON_ProjectilePower,

        DYNAMIC_POWERUP,
        ELITE_Count,
        POWERUPS_ContextItem,

        CUSTOMDES_FireDamage_Percent,
        CUSTOMDES_IceDamage_Percent,
        CUSTOMDES_FireDamage_Duration,
        CUSTOMDES_FireDamage,
        NATIVE_RESOLVER,
        WEAPON_ActualDamage,
        /// <summary>
        /// Keys sharing a prefix are not always adjacent; ICON_Armor sits apart from the other ICON
        /// keys, so a prefix never maps to one contiguous range.
        /// </summary>
        ICON_Armor,
        
        CHARACTERSTATSCALING,
        
        TERMS_Supercrit,
        SECONDARY_LastHitCriticalDamage,

        STAT_Bounce,
        SECONDARY_BounceDamageLoss,

        THIRD_ThirdDamage,

        SECONDARY_MoveSpeedReduced,
        
        /// <summary>
        /// Append new keys at the end so existing ordinals stay stable.
        /// </summary>
        TERMS_Cold,
        /// <summary>
        /// Counting from 0 across all 40 members, RULE_Description is 39.
        /// </summary>
        RULE_Description
    }
}
