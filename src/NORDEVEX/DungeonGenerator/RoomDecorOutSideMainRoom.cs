/*
 * Scatters decor props along a single wall strip of a room, picked at random per call, for a
 * dungeon generator asset. GetDecorTransformRule picks a side, lists candidate cells along that
 * edge, and drops any cell whose rotated footprint touches an obstacle cell from GetCellObstacle.
 * It then draws free cells at random, removing each pick's footprint from the candidates. Finally
 * it emits transforms whose rotation and offset come from the two private side helpers. Returned
 * positions are in full-map coordinates, since the AdditionSize margin is added to each pick.
 */
namespace NORDEVEX.DungeonGenerator
{
    using System.Collections.Generic;
    using UnityEngine;

    [CreateAssetMenu(menuName = "Database/MapGenerateData/RoomDecorOutSideMainRoom", fileName = "RoomDecorOutSideMainRoom")]
    public class RoomDecorOutSideMainRoom : DecorRuleBase
    {
        /// <summary>
        /// Returns true for any finalize data, so this rule is never filtered out by room state.
        /// </summary>
        public override bool CanSelect(FinalizeData finalizeData)
        {
            return true;
        }

        public override void GetDecorTransformRule(PropData propData, ref FinalizeData finalizeData, URandom uRandom, out List<PropTransformData> propTransformData)
        {
            propTransformData = new List<PropTransformData>();
            var widthRoom = finalizeData.WidthRoom;
            var lenghtRoom = finalizeData.LenghtRoom;
            var tileSize = finalizeData.TileSize;
            var additionSize = finalizeData.AdditionSize;
            // Unity's int Range excludes the upper bound, so randomNumber.y itself is never drawn.
            var number = Random.Range(propData.randomNumber.x, propData.randomNumber.y);
            var cells = new List<Vector2Int>();
            Side side = Side.None;
            var size = propData.size;
            var from = 0;
            var to = 0;
            var widthRange = widthRoom;
            var lenghtRange = lenghtRoom;
            // Sides 0 to 3 map to Up, Down, Left and Right.
            var randomSide = Random.Range(0, 4);
            switch (randomSide)
            {
                // Up uses only row i = 0 (from 0, widthRange 1), with j starting at 1 because to
                // is set to 1.
                case 0:
                    side = Side.Up;
                    widthRange = 1;
                    // The strip is shortened by the prop size plus one cell, so the prop stays
                    // inside the room. For example, a length of 10 and a size of 3 give j = 1..5.
                    lenghtRange = lenghtRoom - size.x - 1;
                    to = 1;
                    break;
                case 1:
                    side = Side.Down;
                    // widthRange is still widthRoom here, so only the last row is used: a width of
                    // 8 gives i = 7 alone.
                    from = widthRange - 1;
                    lenghtRange = lenghtRoom - size.x - 1;
                    to = 1;
                    break;
                case 2:
                    side = Side.Left;
                    // Left uses only column j = 0 (to stays 0), with i running from 1 to widthRoom
                    // - size.y - 2.
                    lenghtRange = 1;
                    widthRange = widthRoom - size.y - 1;
                    from = 1;
                    break;
                case 3:
                    side = Side.Right;
                    // Right sets to from the unshortened lenghtRange, so only column j =
                    // lenghtRoom - 1 is used.
                    to = lenghtRange - 1;
                    widthRange = widthRoom - size.y - 1;
                    from = 1;
                    break;
            }

            for (int i = from; i < widthRange; i++)
            {
                for (int j = to; j < lenghtRange; j++)
                {
                    cells.Add(new Vector2Int(i, j));
                }
            }

            // The footprint is taken for the chosen side, so rotated props test the correct cells.
            var sizeBySide = propData.GetSizeBySide(side);
            var cellObstacle = GetCellObstacle(finalizeData);
            // A candidate is kept only if every cell of its side-adjusted footprint, shifted into
            // map coordinates, is obstacle-free.
            var filterCells = cells.FindAll(x =>
            {
                for (int i = 0; i < sizeBySide.x; i++)
                {
                    for (int j = 0; j < sizeBySide.y; j++)
                    {
                        Vector2Int cell = x + new Vector2Int(i, j) + new Vector2Int(additionSize, additionSize);
                        if (cellObstacle.Contains(cell))
                        {
                            return false;
                        }
                    }
                }

                return true;
            });
            // The spawn count never exceeds the number of free candidate cells.
            var numberSpawns = Mathf.Min(number, filterCells.Count);
            var cellPick = new List<Vector2Int>();
            // Caps the loop at 10 draws, so repeated duplicate picks cannot spin forever.
            int maxLoop = 0;
            while (numberSpawns > 0)
            {
                // Either exit can end the loop early, so fewer props than numberSpawns may be
                // returned.
                if (filterCells.Count <= 0 || maxLoop >= 10)
                {
                    Debug.LogError("Break");
                    break;
                }

                maxLoop++;
                var rdIndex = Random.Range(0, filterCells.Count);
                // Picked cells carry the margin, while filterCells does not, so the removal below
                // takes the margin off again before comparing.
                var cell = new Vector2Int(filterCells[rdIndex].x, filterCells[rdIndex].y) + new Vector2Int(additionSize, additionSize);
                // Drawing an already picked cell uses up one of the ten draws without adding a
                // spawn.
                if (cellPick.Contains(cell) == false)
                {
                    cellPick.Add(cell);
                    numberSpawns--;
                }

                // Removes the footprint cells that start at the pick, so later picks cannot start
                // inside it. A 2x1 footprint picked at filter cell (3,0) removes (3,0) and (4,0).
                // Cells before the pick stay, so footprints starting just before it are not
                // removed.
                for (int i = 0; i < sizeBySide.x; i++)
                {
                    for (int j = 0; j < sizeBySide.y; j++)
                    {
                        var cell1 = cell + new Vector2Int(i, j) - new Vector2Int(additionSize, additionSize);
                        if (filterCells.Contains(cell1))
                        {
                            filterCells.Remove(cell1);
                        }
                    }
                }
            }

            foreach (var item in cellPick)
            {
                // Every prop in one call shares the same side, rotation and offset, since the side
                // is drawn once per call.
                propTransformData.Add(new PropTransformData()
                {
                    side = side,
                    position = new Vector3Int(item.x, item.y, 0),
                    rotation = this.GetRotationBySide(side),
                    offsetPosition = this.GetOffsetPositionBySide(side) * tileSize
                });
            }
        }

        /// <summary>
        /// Right falls through to the default and keeps zero rotation.
        /// </summary>
        private Vector3 GetRotationBySide(Side side)
        {
            switch (side)
            {
                case Side.Up:
                    return new Vector3(0, -180, 0);
                case Side.Down:
                    return new Vector3(0, 270, 0);
                case Side.Left:
                    return new Vector3(0, -90, 0);
                default:
                    return Vector3.zero;
            }
        }

        /// <summary>
        /// The result is multiplied by tileSize at the caller, so these are tile units, not world
        /// units. Left gets no offset.
        /// </summary>
        private Vector3 GetOffsetPositionBySide(Side side)
        {
            switch (side)
            {
                case Side.Up:
                    return new Vector3(0, 0, -1);
                case Side.Down:
                    return new Vector3(0, 0, 1);
                case Side.Left:
                    return new Vector3(0, 0, 0);
                case Side.Right:
                    return new Vector3(0, 0, 1);
                default:
                    return Vector3.zero;
            }
        }
    }
}
