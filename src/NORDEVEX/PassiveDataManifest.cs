/*
 * Holds passive definitions and the IDs allowed as power-ups. GetData returns the first definition
 * with a matching ID.
 */
using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
	[CreateAssetMenu(menuName = "Database/PassiveDataManifest")]
	public class PassiveDataManifest : ScriptableObject
	{
		public List<PassiveData> list;

		public List<PassiveID> limitPassivesForPowerUp;

		public PassiveData GetData(PassiveID passiveID)
		{
			var data = list.Find(x => x.passiveID == passiveID);
			return data;
		}

		/// <summary>
		/// Keeps the order of limitPassivesForPowerUp and skips IDs with no definition. A repeated
		/// ID adds its definition twice.
		/// </summary>
		public List<PassiveData> CreatePassiveListForPowerUps()
		{
			var list = new List<PassiveData>();

			foreach (var passiveID in limitPassivesForPowerUp)
			{
				var passiveData = GetData(passiveID);
				if (passiveData != null)
				{
					list.Add(passiveData);
				}
			}

			return list;
		}
	}
}
