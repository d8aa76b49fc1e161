/*
 * Decor rule that scatters a prop over a regular grid of interior cells and skips cells reported
 * as obstacles. It places either a random number of those cells or all of them. Candidate cells
 * are built in padded-grid coordinates. A count is then chosen and passed with the candidates to
 * the shared random source for picking.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace NORDEVEX.DungeonGenerator
{
    [CreateAssetMenu(menuName = "Database/MapGenerateData/DecorRule/ColumnLightRandom", fileName = "ColumnLightRandom")]
    public class ColumnLightRandom : DecorRuleBase
    {
        public int widthRange;
        public int lenghtRange;
        /// <summary>
        /// When set, every free grid cell gets a placement instead of a random number of them.
        /// </summary>
        public bool notRandomPosition;
        public override bool CanSelect(FinalizeData finalizeData)
        {
            return true;
        }

        public override void GetDecorTransformRule(PropData propData, ref FinalizeData finalizeData, URandom uRandom, out List<PropTransformData> propTransformData)
        {
            propTransformData = new List<PropTransformData>();

            // A zero step would never advance the grid loops, so the rule returns an empty list
            // instead.
            if (widthRange == 0 || lenghtRange == 0)
            {
                return;
            }

            int widthRoom = finalizeData.WidthRoom;
            int lenghtRoom = finalizeData.LenghtRoom;
            var tileSize = finalizeData.TileSize;
            int additionSize = finalizeData.AdditionSize;

            List<Vector2Int> cellObstacle = GetCellObstacle(finalizeData);        
            List<Vector2Int> targetRandom = new List<Vector2Int>();

            // Both axes start one step in and stop before the last cell. Example: room width 8
            // with step 3 gives 3 and 6; with margin 2 these become 5 and 8.
            for (int widthIndex = widthRange; widthIndex < widthRoom - 1; widthIndex += widthRange)
            {
                for (int lenghtIndex = lenghtRange; lenghtIndex < lenghtRoom - 1; lenghtIndex += lenghtRange)
                {
                    Vector2Int value = new Vector2Int(widthIndex, lenghtIndex) + new Vector2Int(additionSize, additionSize);
                    // The candidate already includes the margin, so only obstacle cells given in
                    // padded-grid coordinates are matched.
                    if (!cellObstacle.Contains(value))
                    {
                        targetRandom.Add(value);
                    }
                }
            }

            // Integer Range excludes its upper bound: with 5 candidates the count is 1 to 5; with
            // none, Range(0, 1) gives 0.
            int targetRandomValue = UnityEngine.Random.Range((int)Mathf.Min(1, targetRandom.Count), targetRandom.Count + 1);
            if (notRandomPosition)
            {
                targetRandomValue = targetRandom.Count;
            }

            List<Vector2Int> defaultRandom = new List<Vector2Int>();
            foreach (var data in uRandom.RandomPick(targetRandom, targetRandomValue))
            {
                defaultRandom.Add(data);
            }

            foreach (var default_ in defaultRandom)
            {
                // Positions already include the margin. Side and rotation are fixed here, and the
                // prop's own offset position is not applied.
                propTransformData.Add(new PropTransformData()
                {
                    side = Side.None,
                    position = new Vector3Int(default_.x, default_.y, 0),
                    rotation = Vector3.zero,
                });
            }
        }
    }
}
