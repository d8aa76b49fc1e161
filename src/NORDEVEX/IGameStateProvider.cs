using System;
using UnityEngine;

namespace NORDEVEX
{
	/// <summary>
	/// Central run state: flow control, timers, graphics quality and run events.
	/// </summary>
	public interface IGameStateProvider
	{
		CharacterData CurrentCharacterData { get; }
		GameConfig GameConfig { get; }

		DifficultyModifierData CurrentDifficultyModifier { get; }

		// Main gameplay values
		bool IsGameStateAllowsMovement { get; }
		bool IsStageClearing { get; }
		bool IsCharacterSelected { get; }
		bool IsGameEnded { get; }
		bool IsGameStarted { get; }

		bool IsPausedGame { get; }

		void AddDamage(float damage, int hits, Vector3 damagePosition);
		void SetCameraFollow(Transform target, float dampingSpeed);
		void IncreaseKillCount(int c);
		void IncreaseEliteKillCount(int c);
		void SpawnBossChest(Vector3 location);

		GameLevel CurrentGameLevel { get; }

		/// <summary>
		/// ElapsedTime and RunTime are separate timers.
		/// </summary>
		float ElapsedTime { get; }
		float RunTime { get; }
		void StartRun();
		void RestartRun();
		void GoToMainMenu();
		void GoToCharacterSelect();

		/// <summary>
		/// Pass true for the final victory, which also raises OnFinalVictory.
		/// </summary>
		void ProceedToVictory(bool isFinalVictory = false);
		void ProceedToNextLevel();

		bool IsEndOfLevelState { get; }
		
		// UI Values
		float DamageNumberScale { get; }
		bool ShouldShowHUD { get; }

		/// <summary>
		/// use for module reference. For example, change intensity depend on Graphic quality.
		/// </summary>
		/// <returns></returns>
		int GetCurrentGraphicQuality();
		/// <summary>
		/// use for add more gameobject for VFX when graphic high.
		/// </summary>
		/// <returns></returns>
		bool IsVfxHighQuality();
		/// <summary>
		/// By default the current hero is destroyed, and the new one is not placed at the old
		/// position.
		/// </summary>
		void ReloadCharacter(bool emitCharacterLoadEvent, bool destroyCurrentHero = true, bool spawnAtPreviousHeroLocation = false);

		event Action OnRunStart;
		event Action OnRunEnd;
		event Action OnFinalVictory;

		bool EnableSystem { get; }
		
		bool IsFinalBossDie { get; }
		// UI Setting
		event Action<bool> OnUISetting;
		/// <summary>
		/// Settable so that scene or level transitions can block input.
		/// </summary>
		bool IsTransitioning { get; set; }
		bool IsFinalVictory { get; }
		event Action eventGraphicQualityChanged;
	}
}
