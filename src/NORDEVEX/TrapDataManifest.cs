/*
 * Holds trap definitions and per-level trap count ranges. It looks traps up by ID, rolls a trap
 * count for a level and gives a damage multiplier for a difficulty.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Serialization;

namespace NORDEVEX
{
	[CreateAssetMenu(menuName = "Database/TrapDataManifest")]
	public class TrapDataManifest : ScriptableObject
	{
		public List<TrapData> trapList;

		public List<TrapCountRange> trapCountRange;

		[System.Serializable]
		public class TrapCountRange
		{
			public int level;
			public int trapMin;
			public int trapMax;
		}

		public TrapData GetData (TrapID trapID)
		{
			return trapList.Find (x => x.trapID == trapID);
		}

		/// <summary>
		/// Unlike GetData, this and the next two methods read a field of the found trap directly,
		/// so the ID must be present in trapList.
		/// </summary>
		public GameObject GetEnemyAttackPrefab (TrapID trapID)
		{
			TrapData castAttack = trapList.Find (x => x.trapID == trapID);
			return castAttack.castingAttackEnemyPrefab;
		}

		public GameObject GetPlayerAttackPrefab (TrapID trapID)
		{
			TrapData castAttack = trapList.Find (x => x.trapID == trapID);
			return castAttack.castingAttackPlayerPrefab;
		}

		public GameObject GetTrapBlockPrefab (TrapID trapID)
		{
			TrapData castAttack = trapList.Find (x => x.trapID == trapID);
			return castAttack.trapBlockPrefab;
		}
		
		/// <summary>
		/// When no entry has this level, the last list entry is used. The int Random.Range excludes
		/// its max, hence the + 1, so the range (2, 4) yields 2, 3 or 4.
		/// </summary>
		public int GetTrapCount(int level)
		{
			var data = trapCountRange.Find (x => x.level == level);
			if (data == null)
			{
				data = trapCountRange[trapCountRange.Count - 1];
			}
			return UnityEngine.Random.Range (data.trapMin, data.trapMax + 1);
		}
		
		/// <summary>
		/// Returns 1 plus the bonus, so a value of 0.25 gives 1.25. A missing difficulty uses the
		/// last entry's value. A null trap or an empty list gives 1.
		/// </summary>
		public float GetDamageBonusByDifficulty(TrapData data, DifficultyID difficultyID)
		{
			if (data != null)
			{
				if (data.multiplierByDiffs.Count == 0)
				{
					return 1f;
				}
				var diff = data.multiplierByDiffs.Find(x => x.diffID == difficultyID);
				if (diff != null)
				{
					return 1f + diff.value;
				}
				return 1f + data.multiplierByDiffs[data.multiplierByDiffs.Count - 1].value;
			}
			return 1f;
		}
	}
}
