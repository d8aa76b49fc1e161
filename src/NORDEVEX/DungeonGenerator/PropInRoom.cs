/*
 * Fills a rectangle inside the room with props at each configured height. The two corners are
 * HalfRoomData values: each axis is a reference point resolved by GetValue against the room size,
 * plus a fixed addition. The corners are sorted into min and max, and the rectangle is walked,
 * optionally at an interval. Each visited cell and height yields one placement with this asset's
 * fixed offsets, rotation and side.
 */
namespace NORDEVEX.DungeonGenerator
{
    using System.Collections.Generic;
    using UnityEngine;

    [CreateAssetMenu(menuName = "Database/MapGenerateData/DecorRule/PropInRoom", fileName = "PropInRoom")]
    public class PropInRoom : DecorRuleBase
    {
        public HalfRoomData from;
        public HalfRoomData to;
        /// <summary>
        /// When false, both steps are 1. A configured interval of 0 also falls back to 1 so the
        /// loops advance.
        /// </summary>
        public bool useInterval;
        public int intervalWidth;
        public int intervalLenght;
        public List<int> heights;
        public Vector3 offsetPosition;
        public Vector3 offsetRotation;
        public Side side;
        public override bool CanSelect(FinalizeData finalizeData)
        {
            return true;
        }
        public override void GetDecorTransformRule(PropData propData, ref FinalizeData finalizeData, URandom uRandom, out List<PropTransformData> propTransformData)
        {
            propTransformData = new List<PropTransformData>();
            if (heights == null || heights.Count == 0)
            {
                return;
            }

            // A corner axis left at the enum's zero value ends the rule with no placements.
            if (from.x == 0 || from.y == 0 || to.x == 0 || to.y == 0)
            {
                return;
            }
            var fromTmp = new Vector2Int(this.GetValue(from.x, finalizeData.WidthRoom, finalizeData.LenghtRoom) + from.additionX, this.GetValue(from.y, finalizeData.WidthRoom, finalizeData.LenghtRoom) + from.additionY);
            var toTmp = new Vector2Int(this.GetValue(to.x, finalizeData.WidthRoom, finalizeData.LenghtRoom) + to.additionX, this.GetValue(to.y, finalizeData.WidthRoom, finalizeData.LenghtRoom) + to.additionY);
            // Corners may be given in either order; min and max make both loops run upward.
            var minCell = new Vector2Int(Mathf.Min(fromTmp.x, toTmp.x), Mathf.Min(fromTmp.y, toTmp.y));
            var maxCell = new Vector2Int(Mathf.Max(fromTmp.x, toTmp.x), Mathf.Max(fromTmp.y, toTmp.y));
            var widthRange = maxCell.x - minCell.x;
            var lenghtRange = maxCell.y - minCell.y;
            var intervalWidthRange = this.useInterval ? this.intervalWidth : 1;
            var intervalLenghtRange = this.useInterval ? this.intervalLenght : 1;
            intervalWidthRange = intervalWidthRange == 0 ? 1 : intervalWidthRange;
            intervalLenghtRange = intervalLenghtRange == 0 ? 1 : intervalLenghtRange;
            // The max edge is exclusive. With HalfWidth to MaxWidth in a 10-wide room, the columns
            // are 5 to 9. Equal corners on an axis give no placements.
            for (int i = minCell.x; i < minCell.x + widthRange; i += intervalWidthRange)
            {
                for (int j = minCell.y; j < minCell.y + lenghtRange; j += intervalLenghtRange)
                {
                    for (int k = 0; k < heights.Count; k++)
                    {
                        var height = this.heights[k];
                        propTransformData.Add(new PropTransformData()
                        {
                            position = new Vector3Int(i, j, height) + new Vector3Int(finalizeData.AdditionSize, finalizeData.AdditionSize, 0),
                            offsetPosition = this.offsetPosition,
                            rotation = this.offsetRotation,
                            side = this.side,
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Maps a reference point to a coordinate: min ends give 0, max ends give the full size,
        /// and halves round down, so a length of 7 gives 3. Any other value gives 0.
        /// </summary>
        private int GetValue(HalfRoom data, int width, int lenght)
        {
            switch (data)
            {
                case HalfRoom.MinWidth:
                    return 0;
                case HalfRoom.MaxWidth:
                    return width;
                case HalfRoom.MinLenght:
                    return 0;
                case HalfRoom.MaxLenght:
                    return lenght;
                case HalfRoom.HalfWidth:
                    return Mathf.FloorToInt(width / 2f);
                case HalfRoom.HalfLenght:
                    return Mathf.FloorToInt(lenght / 2f);
                default:
                    return 0;
            }
        }
    }
}
