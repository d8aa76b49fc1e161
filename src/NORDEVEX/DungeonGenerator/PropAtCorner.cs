/*
 * Decor rule that stacks props in room corners, one corner per wall entry. Each entry's side
 * selects which corner of the padded grid is used. Its height list gives one placement per height.
 * Its own rotate side, rotation and offset are copied onto every placement.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace NORDEVEX.DungeonGenerator
{
    [CreateAssetMenu(menuName = "Database/MapGenerateData/DecorRule/PropAtCorner", fileName = "PropAtCorner")]
    public class PropAtCorner : DecorRuleBase
    {
        /// <summary>
        /// Entries that share a side stack onto the same corner.
        /// </summary>
        public List<DecorSideData> wallData;
        public override bool CanSelect(FinalizeData finalizeData)
        {          
            return true;
        }

        public override void GetDecorTransformRule(PropData propData, ref FinalizeData finalizeData, URandom uRandom, out List<PropTransformData> propTransformData)
        {
            propTransformData = new List<PropTransformData>();
            foreach (var decor in wallData)
            {
                int widthRoom = finalizeData.WidthRoom;
                int lenghtRoom = finalizeData.LenghtRoom;
                var tileSize = finalizeData.TileSize;
                int additionSize = finalizeData.AdditionSize;

                // The near corner (margin, margin) is the default for any side other than Down,
                // Left or Right.
                int widthIndex = additionSize;
                int lenghtIndex = additionSize;

                switch (decor.side)
                {
                    // Example: a room 5 by 4 with margin 2 gives Down (6, 5), Left (6, 2), Right
                    // (2, 5) and any other side (2, 2).
                    case Side.Down:
                        widthIndex = additionSize + widthRoom - 1;
                        lenghtIndex = additionSize + lenghtRoom - 1;
                        break;

                    case Side.Left:
                        widthIndex = additionSize + widthRoom - 1;
                        break;

                    case Side.Right:
                        lenghtIndex = additionSize + lenghtRoom - 1;
                        break;
                }


                List<Vector3Int> positionToSpawn = new List<Vector3Int>();
                // Heights are placed lowest first; an empty list adds nothing for this entry.
                List<int> order = decor.height.OrderBy(height => height).ToList();

                for (int heightIndex = 0; heightIndex < order.Count; heightIndex++)
                {
                    int height = order[heightIndex];
                    positionToSpawn.Add(new Vector3Int(widthIndex, lenghtIndex, height));

                }
                foreach (var position in positionToSpawn)
                {
                    propTransformData.Add(new PropTransformData()
                    {
                        side = decor.rotateSide,
                        position = position,
                        rotation = decor.offsetRotation,                    
                        offsetPosition = decor.offsetPosition,
                    });
                }
            }
        }
    }
}
