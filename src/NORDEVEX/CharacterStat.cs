/*
 * Stores every stat either in a named field or, failing that, in a dictionary keyed by
 * PowerUpStatID, and sends every read and write through GetRaw and SetRaw so callers only ever use
 * ids. Field maps one or two ids to each field, four integer stats are handled apart with
 * rounding, and None has no storage. Clone and CopyStats snapshot the raw values into _baseStats
 * through SaveBase, so GetStatBaseByID reports the values as of the last clone or copy.
 * GetStatByID adds the provider's runtime bonus on top of the raw value without storing it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// The hero's stats. CharacterData.stat holds the starting values; CharacterManager clones it,
    /// copies the starting values back at each rebuild and adds the power-ups of perks, items and
    /// sets. Named fields hold the stats the game reads directly; any other PowerUpStatID is kept
    /// by id. The names CharacterManager reads some stats by (ArmorPoint, Dodge, Regeneration,
    /// MovementSpeed, CritPower) are the fields of Armor, DodgeChance, Recovery, MoveSpeed and
    /// CritModifier. GetStatByID adds the runtime bonuses of the bonus provider (kill and state bonuses).
    /// </summary>
    [Serializable]
    public class CharacterStat
    {
        /// <summary>
        /// Has no PowerUpStatID, so the id loops never reach it; CopyStats copies it separately and
        /// the stat tables show it under the None entry.
        /// </summary>
        public float maxHealthBase = 10f;
        public float vitality;
        public float damage;
        public float meleePower;
        public float projectilePower;
        public float magicPower;
        public float attackSpeed;
        public float moveSpeed;
        public float recovery;
        public float armor;
        public float luck;
        public float critChance;
        public float critModifier;
        public float dodgeChance;
        public float maxDodgeBonus;
        public float range;
        public float knockback;
        public float resourceGain;
        public float expGain;
        public float healthGainPerFloor;
        public float vitalityGainPerFloor;
        public float dash;
        public float lifeSteal;
        public float itemPrice;
        public float consumableItemsPrice;
        public float pierce;
        public float pierceDamage;
        public float enemySpeed;
        public float enemyAmount;
        public float eliteCount;
        public float areaOfEffect;
        public int attackNullifyCount;
        public int goldStart;
        public float barrelsBonus;
        public int revival;
        public int freeRoll;
        public float pickupRange;
        public float dashCooldown;
        public float weaponTierStartingBonus;
        public float bigger;

        // Stats without a field of their own.
        private Dictionary<PowerUpStatID, float> _otherStats = new Dictionary<PowerUpStatID, float>();
        // The starting values, as copied from the character data.
        private Dictionary<PowerUpStatID, float> _baseStats = new Dictionary<PowerUpStatID, float>();
        /// <summary>
        /// Not serialized, so a fresh instance has no provider until SetBonusProvider is called;
        /// Clone shares the same provider reference.
        /// </summary>
        [NonSerialized] private IBonusPowerUpRuntimeProvider _bonusProvider;

        /// <summary>
        /// Turns a percent stat into a multiplier, runtime bonus included: 20 gives 1.2, and -50
        /// gives 0.5.
        /// </summary>
        public float MoveSpeedMod => 1f + GetStatByID(PowerUpStatID.MoveSpeed) / 100f;
        public float ResourceGainMod => 1f + GetStatByID(PowerUpStatID.ResourceGain) / 100f;

        public CharacterStat Clone()
        {
            // MemberwiseClone copies the fields but shares the dictionary references, so both
            // dictionaries are replaced below to keep the clone independent.
            var clone = (CharacterStat)MemberwiseClone();
            clone._otherStats = new Dictionary<PowerUpStatID, float>(_otherStats);
            clone._baseStats = new Dictionary<PowerUpStatID, float>();
            // The clone's base is its values at the moment of cloning.
            clone.SaveBase();
            return clone;
        }

        // Resets every stat to the values of source (the character data's stat).
        public void CopyStats(CharacterStat source)
        {
            var bonusProvider = _bonusProvider;
            // Enum.GetValues includes the alias ids, so a field they share is written twice with
            // the same value; ids without a field go into _otherStats.
            foreach (PowerUpStatID id in Enum.GetValues(typeof(PowerUpStatID)))
            {
                SetRaw(id, source.GetRaw(id));
            }

            maxHealthBase = source.maxHealthBase;
            // Replaces the dictionary the loop just filled, so it ends up holding exactly source's
            // entries; a stat missing from source reads as 0 either way.
            _otherStats = new Dictionary<PowerUpStatID, float>(source._otherStats);
            _bonusProvider = bonusProvider;
            // After a copy, the base matches the copied starting values again.
            SaveBase();
        }

        public void SetBonusProvider(IBonusPowerUpRuntimeProvider bonusProvider)
        {
            _bonusProvider = bonusProvider;
        }

        // A power-up's value is raised by the percent bonus the mod holds for its stat.
        public void AddPowerup(Powerup powerup, CharacterStatMod characterStatMod)
        {
            if (powerup == null) return;
            // The mod is a percent on top of the power-up: value 5 with a mod of 20 adds 5 × 1.2 =
            // 6; with no mod object the full value 5 is added.
            var mod = characterStatMod != null ? characterStatMod.Get(powerup.powerupStatID) : 0f;
            // Integer-backed stats round the new total to the nearest whole number in SetRaw.
            SetRaw(powerup.powerupStatID, GetRaw(powerup.powerupStatID) + powerup.value * (1f + mod / 100f));
        }

        public float GetStatByID(PowerUpStatID id)
        {
            // The bonus is computed on each call and never stored, so AddPowerup, SetStatValue and
            // SaveBase, which use GetRaw, never see it.
            var bonus = _bonusProvider != null ? _bonusProvider.GetBonusPowerUpRunTime(id, true) : 0f;
            return GetRaw(id) + bonus;
        }

        public float GetStatBaseByID(PowerUpStatID id)
        {
            // Gives 0 for every id until Clone or CopyStats has filled _baseStats.
            return _baseStats.TryGetValue(id, out var value) ? value : 0f;
        }

        // Sets the stat to value, or, with a ratio, takes ratio of the way from the current value to it.
        public void SetStatValue(PowerUpStatID id, float value, CharacterStatMod characterStatMod, float ratio = 1f)
        {
            var current = GetRaw(id);
            // The ratio is clamped to 0..1: current 10, value 20 and ratio 0.5 give 15; ratio 2
            // acts as 1, and a negative ratio leaves the stat unchanged.
            SetRaw(id, current + (value - current) * Mathf.Clamp01(ratio));
        }

        // The key the stat panel shows the stat under, or null for a stat it does not show.
        public string GetStatNameByID(PowerUpStatID id)
        {
            // Linear scan of StatNames; None maps to "currentHealth".
            foreach (var (name, statID) in StatNames)
            {
                if (statID == id) return name;
            }

            return null;
        }

        public List<string> GetListStat()
        {
            // Reads no instance state; the keys come in StatNames order.
            var names = new List<string>();
            foreach (var (name, _) in StatNames)
            {
                names.Add(name);
            }

            return names;
        }

        // The shown stats of stat, by their key, as text.
        public static Dictionary<string, string> GetListStat(CharacterStat stat)
        {
            var map = new Dictionary<string, string>();
            foreach (var (name, id) in StatNames)
            {
                // The "currentHealth" entry prints maxHealthBase; every other entry includes the
                // runtime bonus. The format keeps up to two decimals, so 3.456 becomes "3.46" and
                // 5 becomes "5".
                map[name] = id == PowerUpStatID.None ? stat.maxHealthBase.ToString("0.##") : stat.GetStatByID(id).ToString("0.##");
            }

            return map;
        }

        /// <summary>
        /// The order here is the order of every list and map built from it; each id appears once.
        /// </summary>
        private static readonly (string, PowerUpStatID)[] StatNames =
        {
            ("currentHealth", PowerUpStatID.None),
            ("maxHealth", PowerUpStatID.Vitality),
            ("recovery", PowerUpStatID.Recovery),
            ("lifeSteal", PowerUpStatID.LifeSteal),
            ("damage", PowerUpStatID.Damage),
            ("meleePower", PowerUpStatID.MeleePower),
            ("projectilePower", PowerUpStatID.ProjectilePower),
            ("magicPower", PowerUpStatID.MagicPower),
            ("attackSpeed", PowerUpStatID.AttackSpeed),
            ("critChance", PowerUpStatID.CritChance),
            ("range", PowerUpStatID.Range),
            ("armor", PowerUpStatID.Armor),
            ("dodgeChance", PowerUpStatID.DodgeChance),
            ("moveSpeed", PowerUpStatID.MoveSpeed),
            ("luck", PowerUpStatID.Luck),
            ("resourceGain", PowerUpStatID.ResourceGain),
        };

        private void SaveBase()
        {
            // Clearing first and then filling from the full enum gives every id an entry, aliases
            // and None (stored as 0) included.
            _baseStats.Clear();
            foreach (PowerUpStatID id in Enum.GetValues(typeof(PowerUpStatID)))
            {
                _baseStats[id] = GetRaw(id);
            }
        }

        private float GetRaw(PowerUpStatID id)
        {
            switch (id)
            {
                case PowerUpStatID.Revival: return revival;
                case PowerUpStatID.FreeRoll: return freeRoll;
                case PowerUpStatID.AttackNullifyCount: return attackNullifyCount;
                case PowerUpStatID.GoldStart: return goldStart;
                // None has no storage: reads give 0 and writes are dropped.
                case PowerUpStatID.None: return 0f;
                default:
                    // Returning a ref lets the single switch in Field serve both reading and
                    // writing.
                    ref var field = ref Field(id, out var found);
                    if (found) return field;
                    return _otherStats.TryGetValue(id, out var value) ? value : 0f;
            }
        }

        private void SetRaw(PowerUpStatID id, float value)
        {
            switch (id)
            {
                // These four stats are ints, so the written value is rounded, e.g. 1.6 becomes 2.
                case PowerUpStatID.Revival: revival = Mathf.RoundToInt(value); return;
                case PowerUpStatID.FreeRoll: freeRoll = Mathf.RoundToInt(value); return;
                case PowerUpStatID.AttackNullifyCount: attackNullifyCount = Mathf.RoundToInt(value); return;
                case PowerUpStatID.GoldStart: goldStart = Mathf.RoundToInt(value); return;
                case PowerUpStatID.None: return;
                default:
                    // When found is false the ref points at _unmapped, which is never written; the
                    // value goes to _otherStats instead.
                    ref var field = ref Field(id, out var found);
                    if (found) field = value;
                    else _otherStats[id] = value;
                    return;
            }
        }

        private float _unmapped;

        private ref float Field(PowerUpStatID id, out bool found)
        {
            found = true;
            switch (id)
            {
                case PowerUpStatID.Vitality: return ref vitality;
                case PowerUpStatID.Damage: return ref damage;
                case PowerUpStatID.MeleePower: return ref meleePower;
                case PowerUpStatID.ProjectilePower: return ref projectilePower;
                case PowerUpStatID.MagicPower: return ref magicPower;
                case PowerUpStatID.AttackSpeed: return ref attackSpeed;
                // Alias ids share one field, so writing either id changes what both read.
                case PowerUpStatID.MoveSpeed:
                case PowerUpStatID.MovementSpeed: return ref moveSpeed;
                case PowerUpStatID.Recovery:
                case PowerUpStatID.Regeneration: return ref recovery;
                case PowerUpStatID.Armor:
                case PowerUpStatID.ArmorPoint: return ref armor;
                case PowerUpStatID.Luck: return ref luck;
                case PowerUpStatID.CritChance: return ref critChance;
                case PowerUpStatID.CritModifier:
                case PowerUpStatID.CritPower: return ref critModifier;
                case PowerUpStatID.DodgeChance:
                case PowerUpStatID.Dodge: return ref dodgeChance;
                case PowerUpStatID.MaxDodgeBonus: return ref maxDodgeBonus;
                case PowerUpStatID.Range: return ref range;
                case PowerUpStatID.Knockback: return ref knockback;
                case PowerUpStatID.ResourceGain: return ref resourceGain;
                case PowerUpStatID.ExperienceGain: return ref expGain;
                case PowerUpStatID.HealthGainPerFloor: return ref healthGainPerFloor;
                case PowerUpStatID.VitalityGainPerFloor: return ref vitalityGainPerFloor;
                case PowerUpStatID.Dash: return ref dash;
                case PowerUpStatID.LifeSteal: return ref lifeSteal;
                case PowerUpStatID.ItemPrice: return ref itemPrice;
                case PowerUpStatID.ConsumableItemsPrice: return ref consumableItemsPrice;
                case PowerUpStatID.Pierce: return ref pierce;
                case PowerUpStatID.PierceDamage: return ref pierceDamage;
                case PowerUpStatID.EnemySpeed: return ref enemySpeed;
                case PowerUpStatID.EnemyAmount: return ref enemyAmount;
                case PowerUpStatID.EliteCount: return ref eliteCount;
                case PowerUpStatID.AreaOfEffect: return ref areaOfEffect;
                case PowerUpStatID.AdditionBarrelsCount: return ref barrelsBonus;
                case PowerUpStatID.PickupRange: return ref pickupRange;
                case PowerUpStatID.DashCooldown: return ref dashCooldown;
                case PowerUpStatID.weaponTierStartingBonus: return ref weaponTierStartingBonus;
                case PowerUpStatID.Bigger: return ref bigger;
                default:
                    found = false;
                    return ref _unmapped;
            }
        }
    }
}
