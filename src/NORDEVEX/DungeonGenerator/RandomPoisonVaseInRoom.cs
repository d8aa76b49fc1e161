/*
 * Scatters a random number of vases over free interior floor cells of a main room, each with its
 * own random horizontal offset. Rooms that are not MainRoomFinalizeData get no placements.
 */
namespace NORDEVEX.DungeonGenerator
{
    using System.Collections.Generic;
    using UnityEngine;

    [CreateAssetMenu(menuName = "Database/MapGenerateData/DecorRule/RandomPoisonVaseInRoom", fileName = "RandomPoisonVaseInRoom")]
    public class RandomPoisonVaseInRoom : DecorRuleBase
    {
        public override bool CanSelect(FinalizeData finalizeData)
        {
            return true;
        }

        public override void GetDecorTransformRule(PropData propData, ref FinalizeData finalizeData, URandom uRandom, out List<PropTransformData> propTransformData)
        {
            propTransformData = new List<PropTransformData>();
            if (finalizeData is MainRoomFinalizeData mainRoom)
            {
                // Candidate cells are built in map coordinates, shifted by AdditionSize, to match
                // this obstacle set.
                var cellObstacle = mainRoom.CellFloorObstacle;
                var widthRoom = mainRoom.WidthRoom;
                var lenghtRoom = mainRoom.LenghtRoom;
                var additionSize = mainRoom.AdditionSize;
                var grids = new List<Vector2Int>();
                // The loops start at 1 and stop before the last index, which excludes the outer
                // ring of cells. A room 5 by 4 gives columns 1 to 3 and rows 1 to 2, so 6
                // candidates before obstacles.
                for (int i = 1; i < widthRoom - 1; i++)
                {
                    for (int j = 1; j < lenghtRoom - 1; j++)
                    {
                        var cell = new Vector2Int(i, j) + new Vector2Int(additionSize, additionSize);
                        if (cellObstacle.Contains(cell) == false)
                        {
                            grids.Add(cell);
                        }
                    }
                }

                if (grids.Count > 0)
                {
                    // Int Range excludes its max, so between randomNumber.x and randomNumber.y - 1
                    // cells are requested.
                    var number = UnityEngine.Random.Range(propData.randomNumber.x, propData.randomNumber.y);
                    var pickGrids = RGUtility.RandomPick(uRandom, grids, number);
                    if (pickGrids.Count > 0)
                    {
                        foreach (var item in pickGrids)
                        {
                            var side = propData.offsetTransform.side;
                            // Float Range includes both ends, so the x and z offsets each lie
                            // between 1 and 3 and are drawn per vase. The y offset keeps the prop
                            // data's value.
                            var offsetPosition = new Vector3(UnityEngine.Random.Range(1f, 3f), propData.offsetTransform.offsetPosition.y, UnityEngine.Random.Range(1f, 3f));
                            var offsetRotation = propData.offsetTransform.offsetRotation;
                            // Grid cells already include AdditionSize, so the position is not
                            // shifted again, and z is 0.
                            propTransformData.Add(new PropTransformData()
                            {
                                side = side, position = new Vector3Int(item.x, item.y, 0), offsetPosition = offsetPosition, rotation = offsetRotation
                            });
                        }
                    }
                }
            }
        }
    }
}
