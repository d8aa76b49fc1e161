/*
 * Decor rule that fills every room cell with one prop placement per configured height, stacking
 * props vertically across the whole floor. Each placement reuses the prop's own offset side,
 * offset position and rotation. Room coordinates are shifted by the border margin so they index
 * the padded cell grid rather than the bare room.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace NORDEVEX.DungeonGenerator
{
    [CreateAssetMenu(menuName = "Database/MapGenerateData/DecorRule/AdditionFloor", fileName = "AdditionFloor")]
    public class AdditionFloor : DecorRuleBase
    {
        public List<int> height;
        /// <summary>
        /// Always eligible; no room condition is checked.
        /// </summary>
        public override bool CanSelect(FinalizeData finalizeData)
        {
            return true;
        }

        public override void GetDecorTransformRule(PropData propData, ref FinalizeData finalizeData, URandom uRandom, out List<PropTransformData> propTransformData)
        {
            propTransformData = new List<PropTransformData>();

            int widthRoom = finalizeData.WidthRoom;
            int lenghtRoom = finalizeData.LenghtRoom;
            var tileSize = finalizeData.TileSize;
            int additionSize = finalizeData.AdditionSize;

            // An empty height list yields an empty result, so nothing is placed.
            if (height.Count > 0)
            {
                // Sorting makes each cell's entries run from lowest to highest height; duplicate
                // heights give duplicate placements.
                List<int> orderHeight = height.OrderBy(h => h).ToList();

                for (int width = 0; width < widthRoom; width++)
                {
                    for (int lenght = 0; lenght < lenghtRoom; lenght++)
                    {
                        for (int heightIndex = 0; heightIndex < orderHeight.Count; heightIndex++)
                        {
                            int heightVal = orderHeight[heightIndex];
                            // The z component carries the height. Example: a room 2 by 1 with
                            // heights {3, 0} and margin 1 gives four entries: (1,1,0), (1,1,3),
                            // (2,1,0), (2,1,3).
                            propTransformData.Add(new PropTransformData()
                            {
                                side = propData.offsetTransform.side,                            
                                position = new Vector3Int(width, lenght, heightVal)+new Vector3Int(additionSize,additionSize,0),
                                offsetPosition = propData.offsetTransform.offsetPosition,
                                rotation = propData.offsetTransform.offsetRotation,
                            });
                        }
                    }
                }
            }
        }
    }
}
