/*
 * Reuses the GenerateWall placement pass for the deep wall list: it feeds
 * finalizeData.wallDeepData and accepts every position without the wall placement check.
 */
using NORDEVEX.DungeonGenerator.ThemeNode;
using System.Collections.Generic;
using UnityEngine;
using XNode;

namespace NORDEVEX.DungeonGenerator.GeneratorNode
{
    [System.Serializable]
    public class GenerateDeep : GenerateWall
    {
        protected override List<WallData> GetWallData(FinalizeData finalizeData)
        {
            return finalizeData.wallDeepData;
        }
        protected override bool CanAddWall(int propWidth, int propLenght, Vector2Int position)
        {
            return true;
        }
    }
}
