/*
 * Scatters floor props on random interior cells that keep a clear margin from the floor obstacle
 * list. Candidates are collected first. Then a random number of them is picked through uRandom,
 * and each gets an optional random transform from the prop data.
 */
using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX.DungeonGenerator
{
	[CreateAssetMenu(menuName = "Database/MapGenerateData/FloorObstacleRandomRule", fileName = "FloorObstacleRandomRule")]
	public class FloorObstacleRandomRule : PropRuleBase
	{
		/// <summary>
		/// Half-extents of the square around a candidate that must hold no obstacle; 1 and 1 test a
		/// 3 by 3 block.
		/// </summary>
		public int widthRange;
		public int lenghtRange;

		public override bool CanSelect(FinalizeData finalizeData) { return true; }
		public override void GetTransformRule(PropData propData, ref FinalizeData finalizeData, URandom uRandom, out List<PropTransformData> propTransformData)
		{
			propTransformData = new List<PropTransformData>();
			var width = finalizeData.WidthRoom;
			var lenght = finalizeData.LenghtRoom;
			var size = finalizeData.TileSize;
			var additionSize = finalizeData.AdditionSize;
			// The int overload of Random.Range excludes the maximum, so randomNumber (2, 5) yields
			// 2, 3 or 4.
			var numberRand = Random.Range(propData.randomNumber.x, propData.randomNumber.y);

			var cellObstacle = GetCellObstacle(finalizeData);

			var listPosition = new List<Vector2Int>();
			// Cells within two of any edge are never candidates; a width of 8 gives rows 2 to 5.
			for (int i = 2; i < width - 2; i++)
			{
				for (int j = 2; j < lenght - 2; j++)
				{
					if (CheckInRangeCondition(cellObstacle, new Vector2Int(i, j), additionSize))
					{
						listPosition.Add(new Vector2Int(i, j));
					}
				}
			}

			var loopLimit = Mathf.Min(numberRand, listPosition.Count);
			foreach (var pos in uRandom.RandomPick(listPosition, loopLimit))
			{
				var randTrans = -1;
				if (propData.useRandomTransform && propData.randomTransform.Count > 0)
				{
					randTrans = Random.Range(0, propData.randomTransform.Count);
				}

				var position = new Vector3Int(pos.x, pos.y, 0);

				var transformData = new PropTransformData()
				{
					side = randTrans != -1 ? propData.randomTransform[randTrans].side : 0,
					position = position,
					rotation = randTrans != -1 ? propData.randomTransform[randTrans].offsetRotation : Vector3.zero,
					offsetPosition = randTrans != -1 ? propData.randomTransform[randTrans].offsetPosition : Vector3.zero,
				};

				propTransformData.Add(transformData);
			}
		}

		private bool CheckInRangeCondition(List<Vector2Int> cellObstacle, Vector2Int position, int additionSize)
		{
			for (int w = -widthRange; w <= widthRange; w++)
			{
				for (int l = -lenghtRange; l <= lenghtRange; l++)
				{
					var rangePos = new Vector2Int(w, l);
					// Each checked cell is shifted by AdditionSize before lookup, matching the
					// coordinates the obstacle list is compared in.
					var checkPos = position + rangePos + new Vector2Int(additionSize, additionSize);
					if (cellObstacle.Contains(checkPos))
					{
						return false;
					}
				}
			}

			return true;
		}
	}
}
