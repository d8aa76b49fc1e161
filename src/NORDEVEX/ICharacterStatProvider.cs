/*
 * Contract for reading the hero's stats and related runtime values: data and stat objects, dynamic
 * stat resolution, health, shield, gold and meta currency, gold-to-health conversion, status
 * effect parameters, dash state, and on-hit or on-kill gold values. Most members are read-only.
 * Six properties also have setters: Health, CheckKillCountByStatus, MaxShieldValue, SetShieldVFX,
 * TakeDamagedOnFloor and DamagePosition. Changes are announced through seven events, and three
 * Emit methods sit alongside them.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace NORDEVEX
{
	public interface ICharacterStatProvider
	{
		CharacterDataManifest CharacterDataManifest { get; }
		CharacterData CharacterData { get; }
		CharacterStat CharacterStat { get; }

		/// <summary>
		/// Takes a raw stat value plus its stat ID and returns a float; armor has its own
		/// parameterless variant.
		/// </summary>
		float ResolveDynamic(float statValue, PowerUpStatID statID);
		float ResolveDynamicArmor();

		/// <summary>
		/// The three dynamic solvers take a stat ID alone, a dynamic power-up alone, or both.
		/// </summary>
		float SolveDynamicStat(DynamicStatID dynamicStatID);
		float SolveDynamicConvertStatToStat(DynamicPowerup dynamicPowerUp);
		float SolveDynamicPowerUp(DynamicStatID dynamicStatID, DynamicPowerup dynamicPowerUp);

		float BarrelBonus { get; }

		float Health { get; set; }
		float MaxHealth { get; }

		float Vitality { get; }
		float MagicPower { get; }
		float MeleePower { get; }
		float ProjectilePower { get; }
		float Range { get; }
		float Armor { get; }

		float Luck { get; }
		float MaxDodgeChance { get; }
		int Gold { get; }
		int MetaCurrencyInRun { get; }
		
		float EnemySpeedMod { get; }
		
		int InventoryPointCount { get; }

		/// <summary>
		/// CanPayHpToBuyItem is a general flag, while CheckConditionPayHpToBuyItem tests one
		/// specific float price.
		/// </summary>
		bool CanPayHpToBuyItem { get; }
		bool CheckConditionPayHpToBuyItem(float buyPrice);
		float FractionGoldToHp { get; }
		/// <summary>
		/// Vector to indicate gold to HP ratio
		/// </summary>
		Vector2 GoldToHpRatio { get; }
		/// <summary>
		/// Both conversion methods take an int and return a float HP amount.
		/// </summary>
		float GetNumberHpConvertFromGold(int goldAmount);
		float GetNumberHpConvertFromPrice(int goldAmount);
		
		event Action<int> eventCharacterGoldUpdated;
		event Action<CharacterStat> eventCharacterStatUpdated;
		event Action eventCharacterLoaded;
		event Action eventCharacterHealthUpdated;
		event Action<int> eventCharacterLifeLeech;
		event Action eventShieldUpdated;
		
		void EmitEventHealthUpdated();

		void EmitEventReviveUpdated();
		
		int CharacterLevel { get; }
		DebuffManager DebuffManager { get; }
		BuffManager BuffManager { get; }

		Vector3 HeroPosition { get; }
		Transform HeroTransform { get; }
		int TotalPossibleDash { get; }
		List<float> DashRecoveryProgresses { get; }

		GameObject InventoryGrid { get; }
		int NumberGoldGivingOnHit { get; }
		int GoldGainOnHitAmount { get; }
		
		int NumberGoldOnKillMarkedEnemy { get; }
		int GoldGainOnKillMarkedEnemyAmount { get; }
		
		Vector2Int GoldGivingWhenKillNormalEnemyData { get; }
		Vector2Int GoldGivingWhenKillEliteEnemyData { get; }
		
		float IncreaseMeleePowerValue { get; }

		float MarkedEnemyHealthMod { get; }
		/// <summary>
		/// This mod applies when a champion monster is marked.
		/// </summary>
		float MarkedEliteHealthMod { get; }
		float MarkedEnemySpeedMod { get; }
		
		float DodgeTime { get; }
		int DodgeCountPerFloor { get; }

		// CURSE

		float GetCurseStatusDuration { get; }
		float GetCurseStatusSlowValue { get; }
		float GetCurseStatusDamageBaseRatio { get; }
		
		// LAMB

		float GetLambStatusDuration { get; }

		// RECKONING
		bool CheckKillCountByStatus { get; set; }
		/// <summary>
		/// Looks up an int kill count for one status effect ID.
		/// </summary>
		int GetCurrentNumberKill(StatusEffectID statusEffectID);
		/// <summary>
		/// Has the same signature as IBonusPowerUpRuntimeProvider.GetBonusPowerUpRunTime, so an
		/// implementation can forward one to the other.
		/// </summary>
		float GetBonusPowerUpRunTime(PowerUpStatID powerUpStatID, bool containPerk);
		
		// POISON

		public PoisonCloudData GetPoisonCloudData { get; }

		// SHIELD

		public bool HaveShield { get; }
		public float CurrentShieldValue { get; }
		/// <summary>
		/// Unlike the current shield value, the maximum shield value has a setter.
		/// </summary>
		public float MaxShieldValue { get; set; }

		bool SetShieldVFX { get; set; }

		event Action eventCharacterBonusRuntimeUpdate;
		Character Character { get; }

		float FindMatchingShieldValueConvert(float value);
		/// <summary>
		/// Takes a list of tiered damage entries, an item rarity and a float default value, and
		/// returns a single TieredDamage.
		/// </summary>
		TieredDamage GetTieredDamage(List<TieredDamage> values, ItemRarity rarity, float defaultValue);

		float StrengthIncrease { get; }

		float DexterityIncrease { get; }
		
		float MagicIncrease { get; }

		bool AllWeaponUsesAttackSpeedOfTheSlowestWeapon { get; }
		/// <summary>
		/// This int counter is settable, so callers can change it directly.
		/// </summary>
		int TakeDamagedOnFloor { get; set; }
		float Recovery { get; }
		
		// LifeSteal
		float LifeSteal { get; }

		float GetShieldValue();

		// FEAST
		float FeastStatusLowestSpeedValue { get; }
		float FeastStatusDamageTakenRatio { get; }
		bool AllowSuperCrit { get; }

		void EmitCharacterBonusRuntimeUpdate();

		Vector3 DamagePosition { get; set; }
	}
}
