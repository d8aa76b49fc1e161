/*
 * Runs a continuous line of props along each configured wall side, one per cell and per height,
 * with no obstacle test or random choice. Each DecorSideData entry sets the wall and the heights.
 * It also sets the side, offset and rotation given to every placement on that wall.
 */
namespace NORDEVEX.DungeonGenerator
{
    using System.Collections.Generic;
    using UnityEngine;
    using System.Linq;

    [CreateAssetMenu(menuName = "Database/MapGenerateData/DecorRule/WallUnderline", fileName = "WallUnderline")]
    public class WallUnderline : DecorRuleBase
    {
        public List<DecorSideData> sideData;
        public override bool CanSelect(FinalizeData finalizeData)
        {
            return true;
        }
        public override void GetDecorTransformRule(PropData propData, ref FinalizeData finalizeData, URandom uRandom, out List<PropTransformData> propTransformData)
        {
            propTransformData = new List<PropTransformData>();
            foreach (var item in sideData)
            {
                var widthRoom = finalizeData.WidthRoom;
                var lenghtRoom = finalizeData.LenghtRoom;
                var tileSize = finalizeData.TileSize;
                var additionSize = finalizeData.AdditionSize;
                var from = 0;
                var to = 0;
                // Each side collapses one axis to a single line: Up keeps x at 0, Down keeps the
                // last x, Left keeps z at 0 and Right keeps the last z.
                switch (item.side)
                {
                    case Side.Up:
                        widthRoom = 1;
                        break;
                    case Side.Down:
                        from = widthRoom - 1;
                        break;
                    case Side.Left:
                        lenghtRoom = 1;
                        break;
                    case Side.Right:
                        to = lenghtRoom - 1;
                        break;
                }

                var grids = new List<Vector3Int>();
                // Heights are sorted ascending, so the placements for each cell are listed from
                // lowest to highest.
                var listHeight = item.height.OrderBy(height => height).ToList();
                // Example: the Left side in a room 6 wide with heights 0 and 1 gives 6 cells times
                // 2 heights, 12 placements.
                for (int x = from; x < widthRoom; x++)
                {
                    for (int z = to; z < lenghtRoom; z++)
                    {
                        for (int i = 0; i < listHeight.Count; i++)
                        {
                            var height = listHeight[i];
                            // Height is stored in z, and AdditionSize shifts x and y into map
                            // coordinates.
                            grids.Add(new Vector3Int(x, z, height) + new Vector3Int(additionSize, additionSize, 0));
                        }
                    }
                }

                foreach (var grid in grids)
                {
                    propTransformData.Add(new PropTransformData() { side = item.rotateSide, position = grid, rotation = item.offsetRotation, offsetPosition = item.offsetPosition });
                }
            }
        }
    }
}
