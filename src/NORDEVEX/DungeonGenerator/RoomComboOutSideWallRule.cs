/*
 * Chooses wall prop positions along one room edge, spaced by the prop's size for that side plus an
 * optional gap. It returns a capped random subset at a fixed height. The count is drawn from the
 * prop's range or, in ByRange mode, is how many props fit along the edge.
 */
using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX.DungeonGenerator
{
	[CreateAssetMenu(menuName = "Database/MapGenerateData/WallRule/RoomComboOutSideWallRule", fileName = "RoomComboOutSideWallRule")]
	public class RoomComboOutSideWallRule : WallRuleBase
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
			// Up and Down keep row 0 or the last row; Left and Right keep column 0 or the last
			// column. Each starts one cell in along the edge.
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

			// Only Random mode widens the spacing; with lenght 10, size.y 2 and randomRange 1, Up
			// yields cells 1, 4 and 7.
			int random = wallRandomType == WallRandomType.Random ? randomRange : 0;
			var widthIncrement = random + size.x;
			var lenghtIncrement = random + size.y;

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
				// ByRange replaces the drawn count with edge length over prop size, for example 10
				// / 2 = 5, still capped by the candidates.
				case WallRandomType.ByRange: { numberRand = wallData.side == Side.Up || wallData.side == Side.Down ? Mathf.FloorToInt(finalizeData.LenghtRoom / size.y) : Mathf.FloorToInt(finalizeData.WidthRoom / size.x); break; }
				case WallRandomType.Random: { break; }
			}

			var loopLimit = Mathf.Min(numberRand, listPosition.Count);
			foreach (var pos in uRandom.RandomPick(listPosition, loopLimit))
			{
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
