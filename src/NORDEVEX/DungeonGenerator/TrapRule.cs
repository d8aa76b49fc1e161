/*
 * Places floor traps on a coarse interior grid whose pitch is the prop's width and removes points
 * in the floor obstacle list. A random number of the rest is picked through uRandom, with no
 * rotation or side.
 */
using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX.DungeonGenerator
{
	[CreateAssetMenu(menuName = "Database/MapGenerateData/TrapRule/DefaultTrapRule", fileName = "DefaultTrapRule")]
	public class TrapRule : PropRuleBase
	{
		public override bool CanSelect(FinalizeData finalizeData) { return true; }
		public override void GetTransformRule(PropData propData, ref FinalizeData finalizeData, URandom uRandom, out List<PropTransformData> propTransformData)
		{
			propTransformData = new List<PropTransformData>();
			var width = finalizeData.WidthRoom;
			var lenght = finalizeData.LenghtRoom;
			var size = finalizeData.TileSize;
			var additionSize = finalizeData.AdditionSize;
			// The int Random.Range excludes randomNumber.y, so (1, 4) gives 1 to 3 traps before
			// the candidate cap.
			var numberRand = Random.Range(propData.randomNumber.x, propData.randomNumber.y);


			var spawnPointOffset = Mathf.RoundToInt(propData.size.x);

			// Integer division already floors. Width 10 with pitch 2 gives 5 coarse cells, and
			// indices 1 to 3 map to cells 2, 4 and 6.
			var roomWidth = Mathf.FloorToInt(width / spawnPointOffset);
			var roomLenght = Mathf.FloorToInt(lenght / spawnPointOffset);

			var listPosition = new List<Vector2Int>();
			for (int i = 1; i < roomWidth - 1; i++)
			{
				for (int j = 1; j < roomLenght - 1; j++)
				{
					// The coarse index is scaled back to the room cell it starts at.
					listPosition.Add(new Vector2Int(i * spawnPointOffset, j * spawnPointOffset));
				}
			}

			var cellObstacle = GetCellObstacle(finalizeData);

			var conditionalRemoveList = listPosition.FindAll(x =>
			{
				var checkPos = x + new Vector2Int(additionSize, additionSize);
				if (cellObstacle.Contains(checkPos))
				{
					return false;
				}
				return true;
			});

			var loopLimit = Mathf.Min(numberRand, conditionalRemoveList.Count);
			foreach (var pos in uRandom.RandomPick(conditionalRemoveList, loopLimit))
			{
				// offsetPosition is left at its default.
				var transformData = new PropTransformData()
				{
					side = Side.None,
					position = new Vector3Int(pos.x, pos.y, 0),
					rotation = Vector3.zero,
				};

				propTransformData.Add(transformData);
			}
		}
	}
}
