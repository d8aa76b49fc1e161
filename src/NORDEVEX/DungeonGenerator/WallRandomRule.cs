/*
 * Lays out candidate wall positions along a single room edge, stepping by the prop size for that
 * side plus a gap in Random mode. It returns a random subset at a fixed height with the prop's
 * offset transform.
 */
using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX.DungeonGenerator
{
	[CreateAssetMenu(menuName = "Database/MapGenerateData/WallRule/WallRandomRule", fileName = "WallRandomRule")]
	public class WallRandomRule : WallRuleBase
	{
		public WallRandomType wallRandomType;
		public int randomRange;
		public int height;

		public override void GetWallTransformRule(WallData wallData, PropData propData, ref FinalizeData finalizeData, URandom uRandom, out List<PropTransformData> propTransformData)
		{
			propTransformData = new List<PropTransformData>();
			var width = finalizeData.WidthRoom;
			var lenght = finalizeData.LenghtRoom;
			var startWidth = 0;
			var startLenght = 0;

			var size = propData.GetSizeBySide(wallData.side);
			// Each side collapses one axis to its edge row or column and starts the other axis at
			// 1, so index 0 along the edge is skipped.
			switch (wallData.side)
			{
				case Side.Up:
					{
						width = 1;
						startLenght = 1;
						break;
					}
				case Side.Down:
					{
						startWidth = width - 1;
						startLenght = 1;
						break;
					}
				case Side.Left:
					{
						lenght = 1;
						startWidth = 1;
						break;
					}
				case Side.Right:
					{
						startLenght = lenght - 1;
						startWidth = 1;
						break;
					}
			}

			var listPosition = new List<Vector2Int>();

			int random = wallRandomType == WallRandomType.Random ? randomRange : 0;
			var widthIncrement = random + size.x;
			var lenghtIncrement = random + size.y;

			// Steps must be positive. For example, Left with width 9, size.x 3 and no gap gives
			// rows 1, 4 and 7 in column 0.
			for (int i = startWidth; i < width; i += widthIncrement)
			{
				for (int j = startLenght; j < lenght; j += lenghtIncrement)
				{
					listPosition.Add(new Vector2Int(i, j));
				}
			}

			int numberRand = Random.Range(propData.randomNumber.x, propData.randomNumber.y);
			switch (wallRandomType)
			{
				// ByRange counts how many props fit the edge: LenghtRoom / size.y for Up and Down,
				// WidthRoom / size.x otherwise, all integer division.
				case WallRandomType.ByRange: { numberRand = wallData.side == Side.Up || wallData.side == Side.Down ? Mathf.FloorToInt(finalizeData.LenghtRoom / size.y) : Mathf.FloorToInt(finalizeData.WidthRoom / size.x); break; }
				case WallRandomType.Random: { break; }
			}

			var loopLimit = Mathf.Min(numberRand, listPosition.Count);
			foreach (var pos in uRandom.RandomPick(listPosition, loopLimit))
			{
				// The configured height becomes z for every placed prop.
				var position = new Vector3Int(pos.x, pos.y, height);

				var transformData = new PropTransformData()
				{
					position = position,
					rotation = propData.offsetTransform.offsetRotation,
					offsetPosition = propData.offsetTransform.offsetPosition,
					side = wallData.side
				};

				propTransformData.Add(transformData);
			}
		}
	}
}
