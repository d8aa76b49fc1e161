/*
 * Scatters a random number of floor props on a coarse grid of the room. The grid steps by the prop
 * width plus one and leaves out the first and last block on each axis. Grid cells that land on an
 * obstacle are dropped, and up to the random count are picked with the shared URandom.
 */
namespace NORDEVEX.DungeonGenerator
{
    using UnityEngine;
    using System.Collections.Generic;

    [CreateAssetMenu(menuName = "Database/MapGenerateData/Floor8x8RandomRule", fileName = "Floor8x8RandomRule")]
    public class Floor8x8RandomRule : PropRuleBase
    {
        public override bool CanSelect(FinalizeData finalizeData)
        {
            return true;
        }

        public override void GetTransformRule(PropData propData, ref FinalizeData finalizeData, URandom uRandom, out List<PropTransformData> propTransformData)
        {
            propTransformData = new List<PropTransformData>();
            var widthRoom = finalizeData.WidthRoom;
            var lenghtRoom = finalizeData.LenghtRoom;
            var tileSize = finalizeData.TileSize;
            // Int Range excludes randomNumber.y, so the count lies between randomNumber.x and
            // randomNumber.y - 1.
            var randomNumber = UnityEngine.Random.Range(propData.randomNumber.x, propData.randomNumber.y);
            var distance = Mathf.RoundToInt(propData.size.x + 1);
            // Example: room width 10 with prop size x 1 gives distance 2 and widthCount 5. The
            // loop then runs i from 1 to 3, placing cells at x 2, 4 and 6.
            var widthCount = Mathf.FloorToInt(widthRoom / distance);
            var lenghtCount = Mathf.FloorToInt(lenghtRoom / distance);
            var cells = new List<Vector2Int>();
            for (int i = 1; i < widthCount - 1; i++)
            {
                for (int j = 1; j < lenghtCount - 1; j++)
                {
                    // The block index is scaled back to the room cell it starts at.
                    cells.Add(new Vector2Int(i * distance, j * distance));
                }
            }

            var cellObstacle = GetCellObstacle(finalizeData);
            var additionSize = finalizeData.AdditionSize;
            var filter = cells.FindAll(x =>
            {
                // The obstacle set is in full-map coordinates, shifted by AdditionSize.
                var cell = x + new Vector2Int(additionSize, additionSize);
                if (cellObstacle.Contains(cell))
                {
                    return false;
                }

                return true;
            });
            // Capping at the filtered count means RandomPick is never asked for more cells than
            // are free. The emitted positions stay in room coordinates, without AdditionSize.
            var numberSpawn = Mathf.Min(randomNumber, filter.Count);
            var pickGrids = RGUtility.RandomPick(uRandom, filter, numberSpawn);
            foreach (var item in pickGrids)
            {
                propTransformData.Add(new PropTransformData()
                {
                    side = Side.None,
                    position = new Vector3Int(item.x, item.y, 0),
                    rotation = Vector3.zero,
                });
            }
        }
    }
}
