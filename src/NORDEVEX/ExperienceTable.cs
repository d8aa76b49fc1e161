/*
 * Holds, as an asset, the experience required and the inventory points granted for each level-up.
 * Two private generators can refill the table with a linear or a logarithmic progression.
 */
using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
	[CreateAssetMenu(fileName = "ExperienceTable", menuName = "Database/ExperienceTable")]
	public class ExperienceTable : ScriptableObject
	{
		[System.Serializable]
		public struct LevelUpInfo
		{
			public double requiredExp;
			public int inventoryPoints;
		}

		public List<LevelUpInfo> expToLevelUpTable;
		
		/// <summary>
		/// Replaces the table with a linear progression. Start 10, increase 5 and three levels give
		/// 10, 15 and 20.
		/// </summary>
		void GenerateFakeData(int totalLevel, int start, int increase, int invPoint)
		{
			expToLevelUpTable = new List<LevelUpInfo>();
			double curr = start;
			for (int i = 0; i < totalLevel; ++i)
			{
				expToLevelUpTable.Add(new LevelUpInfo()
				{
					requiredExp = curr,
					inventoryPoints = invPoint
				});
				curr += increase;
			}
		}
		
		void GenerateFakeDataWithLogarithm(int totalLevel, int start, int increase, int invPoint)
		{
			expToLevelUpTable = new List<LevelUpInfo>();
			for (int i = 0; i < totalLevel; ++i)
			{

				// Level 0 always gets start, because log10(1) = 0. With start 10 and increase 5, i
				// = 9 gives 10 + 9*5*1 = 55. The result is truncated to an integer when stored.
				double curr = start + (double)i * increase* Mathf.Log10(i+1);
				expToLevelUpTable.Add(new LevelUpInfo()
				{
					requiredExp = (int)curr,
					inventoryPoints = invPoint
				});
			}
		}
	}
}
