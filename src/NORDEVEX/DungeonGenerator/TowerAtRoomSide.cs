/*
 * Lines the x axis at row 0 with props every numberTilePerProp cells. It starts at column 0 and
 * stops where the prop width would pass the room width.
 */
namespace NORDEVEX.DungeonGenerator
{
    using System.Collections.Generic;
    using UnityEngine;

    [CreateAssetMenu(menuName = "Database/MapGenerateData/DecorRule/TowerAtRoomSide", fileName = "TowerAtRoomSide")]
    public class TowerAtRoomSide : DecorRuleBase
    {
        /// <summary>
        /// Step between props in cells; it must be positive for the loop to advance.
        /// </summary>
        public int numberTilePerProp;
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
            // Example: room width 10, prop size x 2 and step 3 give starts 0, 3 and 6. The last
            // allowed start is 8, and 9 already exceeds it.
            for (int i = 0; i <= widthRoom - propData.size.x; i += this.numberTilePerProp)
            {
                // Only x and y get AdditionSize; z holds height 0.
                var position = new Vector3Int(i + additionSize, additionSize, 0);
                var transform = new PropTransformData()
                {
                    position = position,
                    offsetPosition = propData.offsetTransform.offsetPosition,
                    rotation = propData.offsetTransform.offsetRotation,
                    side = propData.offsetTransform.side
                };
                propTransformData.Add(transform);
            }
        }
    }
}
