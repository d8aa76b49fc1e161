/*
 * Decor rule that places rows of a prop along the length axis at regular width intervals. Each row
 * starts at a random length offset. It is then filled with placements spaced by the prop's
 * length-axis size for its offset side, and every placement copies the prop's offset side,
 * position and rotation.
 */
using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX.DungeonGenerator
{
    [CreateAssetMenu(menuName = "Database/MapGenerateData/DecorRule/BookShelvesRule", fileName = "BookShelvesRule")]
    public class BookShelvesRule : DecorRuleBase
    {
        public int widthRange;
        public int numberPerRow;
        public override bool CanSelect(FinalizeData finalizeData)
        {
            return true;
        }

        public override void GetDecorTransformRule(PropData propData, ref FinalizeData finalizeData, URandom uRandom, out List<PropTransformData> propTransformData)
        {
            propTransformData = new List<PropTransformData>();
            // Footprint of the prop for its offset side; only its length component is used, as the
            // step between placements in a row.
            Vector3Int size = propData.GetSizeBySide(propData.offsetTransform.side);
            int widthRoom = finalizeData.WidthRoom;
            int lenghtRoom = finalizeData.LenghtRoom;
            int additionSize = finalizeData.AdditionSize;

            int maxIndex = Mathf.FloorToInt(widthRoom / widthRange);

            // Row columns skip the first widthRange cells and stop before the last widthRange.
            // Example: room width 10 with widthRange 3 gives rows at 3 and 6.
            for (int width = widthRange; width < widthRoom - widthRange; width += widthRange)
            {
                // UnityEngine.Random's integer Range excludes its upper bound, so the row start
                // lies from 0 to lenghtRoom - numberPerRow - 2.
                int startLenght = Random.Range(0, lenghtRoom-(numberPerRow+1));
                // numberPerRow is a span in cells, not a count: with size.y 2 and numberPerRow 4,
                // props go at start and start + 2.
                for (int lenght = startLenght; lenght < numberPerRow + startLenght; lenght += size.y)
                {
                    Vector3Int targetPosition = new Vector3Int(width, lenght, 0)+new Vector3Int(additionSize,additionSize,0);
                    propTransformData.Add(new PropTransformData()
                    {
                        side = propData.offsetTransform.side,                    
                        position = targetPosition,
                        offsetPosition = propData.offsetTransform.offsetPosition,
                        rotation = propData.offsetTransform.offsetRotation,
                    });
                }
            }
        }
    }
}
