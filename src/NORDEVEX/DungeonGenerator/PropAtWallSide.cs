/*
 * Lines one or more room walls with props at configured heights. For each DecorSideData entry it
 * narrows the room loop to a single row or column and steps along it by the footprint from
 * GetSizeBySide. Footprints that touch an obstacle or run past the wall end are skipped, and each
 * surviving start yields one candidate per height. In main rooms, candidates on gargoyle trap
 * cells can be dropped. Then either all remaining candidates are kept or a random number are
 * picked with the shared URandom.
 */
namespace NORDEVEX.DungeonGenerator
{
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine;

    [CreateAssetMenu(menuName = "Database/MapGenerateData/DecorRule/PropAtWallSide", fileName = "PropAtWallSide")]
    public class PropAtWallSide : DecorRuleBase
    {
        /// <summary>
        /// When false, every surviving candidate on the side is placed. When true, a random subset
        /// is chosen.
        /// </summary>
        public bool randomNumberEachSide;
        /// <summary>
        /// Enables removing candidates whose x and y match a gargoyle trap position in a main room.
        /// </summary>
        public bool checkCorruptWithTrap;
        public bool notSpawnFirstIndex;
        public bool notSpawnLastIndex;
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
                var from = 0;
                var to = 0;
                var totalWidth = finalizeData.GetSizeBySide(propData.size, item.side);
                // This width-based limit is used for Left and Right. Up and Down recompute it from
                // the room length, because those walls run along the length axis.
                var maxPropSideCenter = Mathf.FloorToInt(widthRoom / totalWidth.x);
                // Each side fixes one axis to a single line: Up keeps x at 0, Down keeps the last
                // x, Left keeps z at 0 and Right keeps the last z. The other axis spans the room.
                switch (item.side)
                {
                    case Side.Up:
                        widthRoom = 1;
                        maxPropSideCenter = Mathf.FloorToInt(lenghtRoom / totalWidth.x);
                        break;
                    case Side.Down:
                        from = widthRoom - 1;
                        maxPropSideCenter = Mathf.FloorToInt(lenghtRoom / totalWidth.x);
                        break;
                    case Side.Left:
                        lenghtRoom = 1;
                        break;
                    case Side.Right:
                        to = lenghtRoom - 1;
                        break;
                }
                var grids = new List<Vector3Int>();
                var cellObstacle = GetCellObstacle(finalizeData);
                var listHeight = item.height.OrderBy(height => height).ToList();
                // With notSpawnFirstIndex set, both loop starts move forward one cell. With
                // notSpawnLastIndex set, each loop end shrinks by one, but only while it stays
                // past its start.
                from = this.notSpawnFirstIndex ? from + 1 : from;
                to = this.notSpawnFirstIndex ? to + 1 : to;
                widthRoom = (this.notSpawnLastIndex && (widthRoom - 1) > from) ? widthRoom - 1 : widthRoom;
                lenghtRoom = (this.notSpawnLastIndex && (lenghtRoom - 1) > to) ? lenghtRoom - 1 : lenghtRoom;
                for (int x = from; x < widthRoom; x += totalWidth.x)
                {
                    for (int z = to; z < lenghtRoom; z += totalWidth.y)
                    {
                        bool check = false;
                        // The whole footprint from (x, z) is tested after shifting it by
                        // AdditionSize into the obstacle set's coordinates. One blocked cell
                        // rejects the start.
                        for (int i = 0; i < totalWidth.x; i++)
                        {
                            for (int j = 0; j < totalWidth.y; j++)
                            {
                                var cell = new Vector2Int(x, z) + new Vector2Int(i, j) + new Vector2Int(finalizeData.AdditionSize, finalizeData.AdditionSize);
                                if (cellObstacle.Contains(cell))
                                {
                                    check = true;
                                    break;
                                }
                            }
                        }

                        if (check)
                        {
                            continue;
                        }

                        for (int i = 0; i < listHeight.Count; i++)
                        {
                            // Example: on the Left side with footprint x 2 and width 7, a start at
                            // x 6 would need cells 6 and 7, so 6 + 2 > 7 drops it. Up and Down
                            // test z the same way. The tests do not depend on the height, so a
                            // start keeps all heights or none.
                            var alreadyOutRoom = x + totalWidth.x > widthRoom && (item.side == Side.Left || item.side == Side.Right);
                            if (alreadyOutRoom)
                            {
                                continue;
                            }

                            var alreadyOutHouse = z + totalWidth.y > lenghtRoom && (item.side == Side.Up || item.side == Side.Down);
                            if (alreadyOutHouse)
                            {
                                continue;
                            }

                            var height = listHeight[i];
                            // Height goes into z, and AdditionSize shifts x and y into map
                            // coordinates.
                            grids.Add(new Vector3Int(x, z, height) + new Vector3Int(finalizeData.AdditionSize, finalizeData.AdditionSize, 0));
                        }
                    }
                }

                if (finalizeData is MainRoomFinalizeData mainRoom)
                {
                    List<Vector2Int> listGargoyleTrap = mainRoom.AllGargoyleTrapPositionData();
                    if (this.checkCorruptWithTrap && listGargoyleTrap.Count > 0)
                    {
                        // Only x and y are compared, so a matching trap cell removes the candidate
                        // at every height.
                        grids = grids.FindAll(pos =>
                        {
                            return listGargoyleTrap.Contains(new Vector2Int(pos.x, pos.y)) == false;
                        });
                    }
                }

                var gridPicks = new List<Vector3Int>();
                gridPicks.AddRange(grids);
                if (this.randomNumberEachSide)
                {
                    gridPicks.Clear();
                    // Int Range excludes its max, so the count runs from randomNumber.x up to one
                    // less than the smaller of maxPropSideCenter and randomNumber.y. It is then
                    // capped by the candidate count.
                    var number = Mathf.Min(UnityEngine.Random.Range(propData.randomNumber.x, Mathf.Min(maxPropSideCenter, propData.randomNumber.y)), grids.Count);
                    gridPicks = RGUtility.RandomPick(uRandom, grids, number);
                }

                foreach (var pick in gridPicks)
                {
                    // Side, offsets and rotation come from the side entry, not from propData.
                    propTransformData.Add(new PropTransformData()
                    {
                        side = item.rotateSide,
                        position = pick,
                        rotation = item.offsetRotation,
                        offsetPosition = item.offsetPosition
                    });
                }
            }
        }
    }
}
