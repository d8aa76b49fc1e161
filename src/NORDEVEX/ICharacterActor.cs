/*
 * Contract for the hero actor that other systems call to change character state: experience,
 * health, gold, revival, meta currency, power-ups, statistics, screen shake, movement limits and
 * visibility. Many statistics methods take Unity native containers (lists, hash maps, arrays), so
 * batched results can be passed in directly. The signatures say nothing about who disposes those
 * containers.
 */
using Unity.Collections;
using UnityEngine;

namespace NORDEVEX
{
	public interface ICharacterActor
	{
		bool IsCharacterInitialized { get; }
		DebuffManager DebuffManager { get; }
        Animator CharacterAnimator { get; }
		Transform CharacterTransform { get; }
		bool IsMovementLocked { get; set; }

		bool RefundActionCooldown(CharacterActionID actionID, RefundActionType refundActionType);
		void SetInvulnerability(float duration, bool flash, bool sfx);

		//statistics

		void AddExperienceBatch(NativeList<EnemyDeathData> collectedData);
		void AddExperience(float exp);
		/// <summary>
		/// Returns a bool. isHealingEffect defaults to true, and the source value tags the kind of
		/// restoration.
		/// </summary>
		bool RestoreHealthpoint(float hp, bool sfx, bool spawnNumberOnChanges, HealthRestorationSource source, bool isHealingEffect = true);
		void ReduceHealthPoint(float hp);
		void AddRevival(int amount);
		void AddGold(int amount, bool isSell = false);
		void RemoveGold(int amount, bool isBuy = false);
		void ClearInventoryPoints();
		void IncreaseInventoryPoints();
		void UpdateDamageStatistics(NativeParallelHashMap<int, float> damageMap);
		void UpdateDamageStatistics(float damage);
		/// <summary>
		/// Takes four inputs in one call: kill counts keyed by int, a list of killed-enemy data,
		/// kill counts with status, and a plain crit-kill count.
		/// </summary>
		void UpdateKillStatistic(NativeParallelHashMap<int, int> killCountByInstanceIDMap, NativeList<EnemyKilledData> killTrack,
			NativeParallelHashMap<int, int> killCountWithStatus, int killByCritCount);
		void UpdateStatusEffectInflictStatistic(int inflictedTimes);
		void DispatchProcEffects(NativeList<ProcPoint> procPoints);
		void UpdateHitStatistic(int hitCount, NativeParallelHashSet<LifeStealData> lifeStealData);
		void UpdateDomainStatistics(NativeArray<int> enemyInDomainCount);

		void Shake(NativeArray<bool> shakeMask);
		void ShakeSingle(ShakeType shakeType);

		void DenyHeroMovementSpace(Vector3 position, float radius);
		void ClampHeroMovementSpace(Vector3 position, float radius, float speed);
		void PlayCharacterSound(CharacterSoundID soundID);

		void SetPositionCharacter(Vector3 position);
		
		void AddPermanentPowerUp(Powerup powerup);
		/// <summary>
		/// Unlike AddPermanentPowerUp, this form also takes an integer duration.
		/// </summary>
		void AddTemporaryPowerUp(Powerup powerup, int duration);
		void AddMetaCurrency(int amount, bool isPlayFeedback = false);
		void RemoveMetaCurrency(int amount, bool isPlayFeedback = false);

		// respawn
		void Revive();
		bool IsReviving { get; set; }
		void SpawnVFXRevive(Vector3 position);

		void RebuildStat();

		/// <summary>
		/// Both this method and ShowCharacter take a System.Action completion callback instead of
		/// returning a value.
		/// </summary>
		void FadeCharacter(System.Action completeCallback);
		void ShowCharacter(System.Action completeCallback);

        CharacterStat GetRealCharacterStat();

        bool RebuildStatEachTimeLevelUp { get; }

	}
}
