/*
 * Contract for loading and clearing levels by number. It exposes current level data, enemy data
 * and entity maps keyed by EnemyID, timing and time-limit values, a chest spawn, the theme, and
 * events for load, start and end.
 */
using NORDEVEX;

using System;
using System.Collections.Generic;

namespace NORDEVEX
{
	public interface ILevelSpawner
	{
		float ElapsedTime { get; }
		bool IsLevelStarted { get; }

		bool IsTimeLimitLevel { get; }
		float GetTimeLimit { get; }

		void LoadLevel(int level);
		void ClearLevel();

		int CurrentLevel { get; }

		LevelData CurrentLevelData { get; }
		Dictionary<EnemyID, EnemyData> CurrentEnemiesDataDict {get; }
        Dictionary<EnemyID, Unity.Entities.Entity> CurrentEnemiesEntityDict { get; }

		int TotalEnemyInLevel { get; }

		event Action eventLoadLevel;
		event Action eventStartLevel;
		event Action eventEndLevel;
		void SpawnChest(UnityEngine.Vector3 position);
        bool UseMapGeneratorV2 { get; }
		ThemeType CurrentThemeType { get; }
    }
}
