/*
 * Places wall props on one edge of the room, or across all of it, at configured heights. For each
 * FillWallData entry the scan is narrowed to a single row or column. Every cell there that already
 * holds props is visited. A transform is emitted for each listed height whose vertical span has no
 * wall prop.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX.DungeonGenerator
{
	[CreateAssetMenu(menuName = "Database/MapGenerateData/WallRule/FillWallByHeight", fileName = "FillWallByHeight")]
	public class FillWallByHeight : WallRuleBase
	{
		public List<FillWallData> fillWallData;
		[Serializable]
		public struct FillWallData
		{
			public Side side;
			public List<int> heights;
		}

		public override bool CanSelect(FinalizeData finalizeData)
		{
			return true;
		}

		public override void GetWallTransformRule(WallData wallData, PropData propData, ref FinalizeData finalizeData, URandom uRandom, out List<PropTransformData> propTransformData)
		{
			propTransformData = new List<PropTransformData>();

			foreach (var data in fillWallData)
			{
				var width = finalizeData.WidthRoom;
				var lenght = finalizeData.LenghtRoom;
				var startWidth = 0;
				var startLenght = 0;

				// Up keeps only row 0 and Down only row WidthRoom - 1. Left keeps column 0 and
				// Right column LenghtRoom - 1. Any other side leaves the whole room in range.
				switch (data.side)
				{
					case Side.Up:
						{
							width = 1;
							break;
						}
					case Side.Down:
						{
							startWidth = width - 1;
							break;
						}
					case Side.Left:
						{
							lenght = 1;
							break;
						}
					case Side.Right:
						{
							startLenght = lenght - 1;
							break;
						}
				}


				for (int i = startWidth; i < width; i++)
				{
					for (int j = startLenght; j < lenght; j++)
					{
						if (!finalizeData.GetCellInRoomData(i, j, out CellData cellData))
						{
							continue;
						}

						if (cellData.PropDataByHeight.Count <= 0)
						{
							continue;
						}

						foreach (var height in data.heights)
						{
							var isCanSpawn = true;
							// The prop spans size.z levels from height upward. For example, height
							// 2 with size.z 3 tests levels 2, 3 and 4, and a wall on any of them
							// blocks the spawn.
							for (int z = 0; z < propData.size.z; z++)
							{
								if (cellData.HavePropID(PropID.Wall, height + z))
								{
									isCanSpawn = false;
									break;
								}
							}

							if (isCanSpawn)
							{
								propTransformData.Add(new PropTransformData()
								{
									side = data.side,
									position = new Vector3Int(i, j, height),
									offsetPosition = propData.offsetTransform.offsetPosition,
									rotation = propData.offsetTransform.offsetRotation
								});
							}
						}
					}
				}
			}
		}
	}
}
