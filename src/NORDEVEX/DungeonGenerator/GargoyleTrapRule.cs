/*
 * Places wall-mounted traps along chosen room edges, on a grid stepped by the prop footprint and
 * clear of floor obstacles. A random total is drawn once. Above one, it is spread over several
 * randomly picked sides; otherwise every trap goes on a single random side. Each trap gets a
 * rotation and a tile-scaled offset taken from its side.
 */
using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX.DungeonGenerator
{
	[CreateAssetMenu(menuName = "Database/MapGenerateData/TrapRule/GargoyleTrapRule", fileName = "GargoyleTrapRule")]
	public class GargoyleTrapRule : PropRuleBase
	{
		/// <summary>
		/// Sides the traps may be placed on; a null or empty list yields no traps.
		/// </summary>
		public List<Side> side;

		public override bool CanSelect(FinalizeData finalizeData) { return true; }
		public override void GetTransformRule(PropData propData, ref FinalizeData finalizeData, URandom uRandom, out List<PropTransformData> propTransformData)
		{
			propTransformData = new List<PropTransformData>();

			if (side == null || side.Count == 0)
			{
				return;
			}

			var width = finalizeData.WidthRoom;
			var lenght = finalizeData.LenghtRoom;
			var size = finalizeData.TileSize;
			var additionSize = finalizeData.AdditionSize;
			var numberRand = Random.Range(propData.randomNumber.x, propData.randomNumber.y);
			var propSize = propData.size;

			// A count of 0 or 1 takes the single-side branch, where 0 places nothing.
			if (numberRand > 1)
			{
				var randomList = uRandom.RandomPick(side, Mathf.Min(numberRand, side.Count));

				for (int i = 0; i < randomList.Count; i++)
				{
					if (numberRand <= 0)
					{
						continue;
					}

					var side = randomList[i];
					// Each side takes a random share from 0 up to what is left, inclusive. The
					// last side takes the whole remainder, though fewer free cells can still cap
					// it.
					var spawnCount = Random.Range(0, numberRand + 1);
					var posicionList = new List<Vector2Int>();

					if (i == randomList.Count - 1)
					{
						spawnCount = numberRand;
					}

					int startWidth = 0, startLenght = 0, maxWidth = width, maxLenght = lenght;

					GetStartPosAndMaxPos(side, ref startWidth, ref startLenght, ref maxWidth, ref maxLenght);

					// Example: a Right edge on a 10 by 10 room with footprint (2, 2) steps rows 1,
					// 3 and 5 along column 9.
					for (int j = startWidth; j < maxWidth; j += propSize.x)
					{
						for (int k = startLenght; k < maxLenght; k += propSize.y)
						{
							posicionList.Add(new Vector2Int(j, k));
						}
					}

					var cellObstacle = GetCellObstacle(finalizeData);
					var conditionalRemoveList = posicionList.FindAll(x =>
					{
						var checkPos = x + new Vector2Int(additionSize, additionSize);
						if (cellObstacle.Contains(checkPos))
						{
							return false;
						}
						return true;
					});

					var loopLimit = Mathf.Min(spawnCount, conditionalRemoveList.Count);

					foreach (var pos in uRandom.RandomPick(conditionalRemoveList, loopLimit))
					{
						propTransformData.Add(new PropTransformData()
						{
							side = side,
							position = new Vector3Int(pos.x, pos.y, 0),
							rotation = GetRotationBySide(side),
							offsetPosition = GetOffsetPositionBySide(side) * size
						});
						// The spent count carries across sides, so once it reaches zero the
						// remaining sides are skipped.
						--numberRand;
					}
				}
			}
			else
			{
				var posicionList = new List<Vector2Int>();
				int startWidth = 0, startLenght = 0, maxWidth = width, maxLenght = lenght;

				var randSideIndex = Random.Range(0, side.Count);
				var selectSide = side[randSideIndex];

				GetStartPosAndMaxPos(selectSide, ref startWidth, ref startLenght, ref maxWidth, ref maxLenght);

				for (int j = startWidth; j < maxWidth; j += propSize.x)
				{
					for (int k = startLenght; k < maxLenght; k += propSize.y)
					{
						posicionList.Add(new Vector2Int(j, k));
					}
				}

				var cellObstacle = GetCellObstacle(finalizeData);
				var conditionalRemoveList = posicionList.FindAll(x =>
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
					propTransformData.Add(new PropTransformData()
					{
						side = selectSide,
						position = new Vector3Int(pos.x, pos.y, 0),
						rotation = GetRotationBySide(selectSide),
						offsetPosition = GetOffsetPositionBySide(selectSide) * size
					});
				}
			}

			// Narrows the scan bounds to one edge strip. The strip starts one cell in and ends
			// propSize.x + 1 (Up, Down) or propSize.y + 1 (Left, Right) cells before the far end.
			// It reads width, lenght and propSize from the enclosing method.
			void GetStartPosAndMaxPos(Side side, ref int startWidth, ref int startLenght, ref int maxWidth, ref int maxLenght)
			{
				switch (side)
				{
					case Side.Up:
						{
							maxWidth = 1;
							maxLenght = lenght - propSize.x - 1;
							startLenght = 1;
							break;
						}
					case Side.Down:
						{
							startWidth = maxWidth - 1;
							maxLenght = lenght - propSize.x - 1;
							startLenght = 1;
							break;
						}
					case Side.Left:
						{
							maxLenght = 1;
							maxWidth = width - propSize.y - 1;
							startWidth = 1;
							break;
						}
					case Side.Right:
						{
							startLenght = maxLenght - 1;
							maxWidth = width - propSize.y - 1;
							startWidth = 1;
							break;
						}
				}
			}
		}

		/// <summary>
		/// Right has no case and falls through to zero rotation, as does any other side.
		/// </summary>
		private Vector3 GetRotationBySide(Side side)
		{
			switch (side)
			{
				case Side.Up: { return new Vector3(0, -180, 0); }
				case Side.Down: { return new Vector3(0, 270, 0); }
				case Side.Left: { return new Vector3(0, -90, 0); }
			}

			return Vector3.zero;
		}

		/// <summary>
		/// Unit offsets along z, scaled by TileSize where they are used; Left and unlisted sides
		/// get no offset.
		/// </summary>
		private Vector3 GetOffsetPositionBySide(Side side)
		{
			switch (side)
			{
				case Side.Up: { return new Vector3(0, 0, -1); }
				case Side.Down: { return new Vector3(0, 0, 1); }
				case Side.Left: { return new Vector3(0, 0, 0); }
				case Side.Right: { return new Vector3(0, 0, 1); }
			}

			return Vector3.zero;
		}
	}
}
