/*
 * Scatters a random number of props over the free floor cells of a main room, including the edge
 * ring. Each prop uses either the prop's single offset transform or one entry chosen at random
 * from its list. Rooms that are not MainRoomFinalizeData get no placements.
 */
namespace NORDEVEX.DungeonGenerator
{
    using System.Collections.Generic;
    using UnityEngine;

    [CreateAssetMenu(menuName = "Database/MapGenerateData/DecorRule/RandomPropInRoom", fileName = "RandomPropInRoom")]
    public class RandomPropInRoom : DecorRuleBase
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
                var cellObstacle = mainRoom.CellFloorObstacle;
                var widthRoom = mainRoom.WidthRoom;
                var lenghtRoom = mainRoom.LenghtRoom;
                var additionSize = mainRoom.AdditionSize;
                var grids = new List<Vector2Int>();
                // The scan covers the full width and length, so a 5 by 4 room gives 20 candidates
                // before obstacles. Cells are kept in map coordinates via AdditionSize to match
                // the obstacle set.
                for (int i = 0; i < widthRoom; i++)
                {
                    for (int j = 0; j < lenghtRoom; j++)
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
                    // cells are requested from RandomPick.
                    var number = UnityEngine.Random.Range(propData.randomNumber.x, propData.randomNumber.y);
                    var pickGrids = RGUtility.RandomPick(uRandom, grids, number);
                    if (pickGrids.Count > 0)
                    {
                        foreach (var item in pickGrids)
                        {
                            var side = propData.offsetTransform.side;
                            var offsetPosition = propData.offsetTransform.offsetPosition;
                            var offsetRotation = propData.offsetTransform.offsetRotation;
                            // When enabled, side, offset and rotation are replaced together from
                            // one randomTransform entry drawn per prop, so the three values come
                            // from the same entry. Range(0, Count) picks an index from 0 to Count
                            // - 1.
                            if (propData.useRandomTransform)
                            {
                                int index = Random.Range(0, propData.randomTransform.Count);
                                side = propData.randomTransform[index].side;
                                offsetPosition = propData.randomTransform[index].offsetPosition;
                                offsetRotation = propData.randomTransform[index].offsetRotation;
                            }

                            // The picked cell already carries AdditionSize, so it is used as is
                            // with z 0.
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
