/*
 * Picks one elevator cell in the room. The column is random across the middle of the width, and
 * the row is 1 or 2 depending on the room length.
 */
namespace NORDEVEX.DungeonGenerator
{
    using System.Collections.Generic;
    using UnityEngine;

    [CreateAssetMenu(menuName = "Database/MapGenerateData/ElevatorTransformRule", fileName = "ElevatorTransformRule")]
    public class ElevatorTransformRule : PropRuleBase
    {
        public override bool CanSelect(FinalizeData finalizeData)
        {
            return true;
        }

        public override void GetTransformRule(PropData propData, ref FinalizeData finalizeData, URandom uRandom, out List<PropTransformData> propTransformData)
        {
            propTransformData = new List<PropTransformData>();
            var widthRoom = finalizeData.WidthRoom;
            // Rooms at least 8 long put the elevator on row 2, shorter rooms on row 1.
            var lenghtRoom = finalizeData.LenghtRoom >= 8 ? 2 : 1;
            var cut = Mathf.FloorToInt(widthRoom / 3f);
            // Int Range excludes its max, so for width 12 cut is 4 and width is 6 or 7. The result
            // is then pulled back to widthRoom - 2 if it reaches the last two cells, and raised to
            // 1 if it is 0.
            var width = Random.Range(cut + (cut / 2), cut * 2);
            if (width >= widthRoom - 1)
            {
                width = widthRoom - 2;
            }

            if (width == 0)
            {
                width = 1;
            }

            propTransformData.Add(new PropTransformData()
            {
                side = Side.None,
                position = new Vector3Int(width, lenghtRoom, 0),
                rotation = Vector3.zero,
            });
        }
    }
}
