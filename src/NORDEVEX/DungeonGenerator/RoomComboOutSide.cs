/*
 * Places a prop against the room sides listed on the asset. For each listed side, the prop
 * footprint is turned with GetSizeBySide, and the side is skipped if the footprint is wider than
 * that wall. Only the Right case adds a placement, at the room's first column and last row.
 */
namespace NORDEVEX.DungeonGenerator
{
    using System.Collections.Generic;
    using UnityEngine;

    [CreateAssetMenu(menuName = "Database/MapGenerateData/DecorRule/RoomComboOutSide", fileName = "RoomComboOutSide")]
    public class RoomComboOutSide : DecorRuleBase
    {
        public List<Side> side;
        public override bool CanSelect(FinalizeData finalizeData)
        {
            return true;
        }

        public override void GetDecorTransformRule(PropData propData, ref FinalizeData finalizeData, URandom uRandom, out List<PropTransformData> propTransformData)
        {
            propTransformData = new List<PropTransformData>();
            // A null or empty side list yields an empty result.
            if (this.side != null && this.side.Count > 0)
            {
                var widthRoom = finalizeData.WidthRoom;
                var lenghtRoom = finalizeData.LenghtRoom;
                var additionSize = finalizeData.AdditionSize;
                var cellObstacle = GetCellObstacle(finalizeData);

                foreach (var item in this.side)
                {
                    var size = finalizeData.GetSizeBySide(propData.size, item);
                    var width = size.x;
                    var height = size.y;
                    var lenght = size.z;
                    // Up and Down walls are measured against the room length, and Left and Right
                    // against the width, matching the axis each wall runs along. For example, a
                    // footprint 5 wide on Up in a room 4 long is skipped.
                    if ((item == Side.Up || item == Side.Down) && width > lenghtRoom)
                    {
                        continue;
                    }

                    if ((item == Side.Left || item == Side.Right) && width > widthRoom)
                    {
                        continue;
                    }

                    switch (item)
                    {
                        case Side.Left:
                            break;
                        case Side.Right:
                            {
                                // Position (0, length - 1), shifted by AdditionSize, is the start
                                // of the Right wall. Offset and rotation come from the prop's
                                // offset transform, and the side is the listed one.
                                propTransformData.Add(new PropTransformData()
                                {
                                    position = new Vector3Int(0, lenghtRoom - 1, 0) + new Vector3Int(additionSize, additionSize, 0),
                                    offsetPosition = propData.offsetTransform.offsetPosition,
                                    rotation = propData.offsetTransform.offsetRotation,
                                    side = item
                                });

                                break;
                            }
                        case Side.Up:
                            break;
                        case Side.Down:
                            break;
                    }
                }
            }
        }
    }
}
