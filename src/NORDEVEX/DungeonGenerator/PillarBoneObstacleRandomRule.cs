/*
 * Places obstacle props on a regular interior grid spaced by the configured ranges, skipping cells
 * in the floor obstacle list. It then keeps a random-sized subset picked through uRandom.
 */
using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX.DungeonGenerator
{
	[CreateAssetMenu(menuName = "Database/MapGenerateData/PillarBoneObstacleRandomRule", fileName = "PillarBoneObstacleRandomRule")]
	public class PillarBoneObstacleRandomRule : PropRuleBase
	{
		public int widthRange;
		public int lenghtRange;

		public override bool CanSelect(FinalizeData finalizeData) { return true; }
		public override void GetTransformRule(PropData propData, ref FinalizeData finalizeData, URandom uRandom, out List<PropTransformData> propTransformData)
		{
			propTransformData = new List<PropTransformData>();

            // If either range were zero, a grid loop would step by nothing and never end, so no
            // props are produced.
            if(widthRange == 0 || lenghtRange == 0)
            {
                return;
            }

			var width = finalizeData.WidthRoom;
			var lenght = finalizeData.LenghtRoom;
			var size = finalizeData.TileSize;
			var additionSize = finalizeData.AdditionSize;

			var cellObstacle = GetCellObstacle(finalizeData); 

			var listPosition = new List<Vector2Int>();
			// The grid starts one step in and stops before the last row; width 10 with widthRange
			// 3 gives rows 3 and 6.
			for (int i = widthRange; i < width - 1; i+= widthRange)
			{
				for (int j = lenghtRange; j < lenght - 1; j+= lenghtRange)
				{
                    var pos = new Vector2Int(i, j);
                    var checkPos = pos + new Vector2Int(additionSize, additionSize);
					if (!cellObstacle.Contains(checkPos))
                    {
                        listPosition.Add(pos);
					}
				}
			}

            // The upper bound is exclusive, so the count runs from none to every candidate.
            var numberRand = Random.Range(0 , listPosition.Count + 1);

            foreach (var pos in uRandom.RandomPick(listPosition, numberRand))
			{
				var randTrans = -1;
				// When random transforms are enabled, one is chosen per prop; otherwise side,
				// rotation and offset stay zero.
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
	}
}
