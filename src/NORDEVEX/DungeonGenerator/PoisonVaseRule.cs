/*
 * Scatters props on a coarse interior grid whose pitch is the prop's width and drops grid points
 * in the floor obstacle list. A random number of the rest is picked through uRandom. Each placed
 * prop gets a random offset within its cell.
 */
using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX.DungeonGenerator
{
	[CreateAssetMenu(menuName = "Database/MapGenerateData/TrapRule/PoisonVaseRule", fileName = "PoisonVaseRule")]
	public class PoisonVaseRule : PropRuleBase
	{
		public override bool CanSelect(FinalizeData finalizeData) { return true; }
		public override void GetTransformRule(PropData propData, ref FinalizeData finalizeData, URandom uRandom, out List<PropTransformData> propTransformData)
		{
			propTransformData = new List<PropTransformData>();
			var width = finalizeData.WidthRoom;
			var lenght = finalizeData.LenghtRoom;
			var size = finalizeData.TileSize;
			var additionSize = finalizeData.AdditionSize;
			var numberRand = Random.Range(propData.randomNumber.x, propData.randomNumber.y);

			// The pitch must round to at least 1, because the room sizes are divided by it.
			var spawnPointOffset = Mathf.RoundToInt(propData.size.x);

			var roomWidth = Mathf.FloorToInt(width / spawnPointOffset);
			var roomLenght = Mathf.FloorToInt(lenght / spawnPointOffset);

			var listPosition = new List<Vector2Int>();
			// Skips the outer ring of coarse cells. Width 12 with pitch 3 gives roomWidth 4, so
			// indices 1 and 2, which are cells 3 and 6.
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
				// Float Random.Range picks x and z offsets anywhere from 2 to 4.
				var offsetPos = new Vector3(Random.Range(2f, 4f), 0, Random.Range(2f, 4f));

				var transformData = new PropTransformData()
				{
					side = Side.None,
					position = new Vector3Int(pos.x, pos.y, 0),
					offsetPosition = offsetPos,
					rotation = Vector3.zero,
				};

				propTransformData.Add(transformData);
			}
		}
	}
}
