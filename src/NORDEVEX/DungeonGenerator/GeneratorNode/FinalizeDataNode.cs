/*
 * Ends the generator chain: BuildData only forwards to the base node, and DebugFinalizeData dumps
 * the finished grid held in _finalizeData to the console. The dump walks every cell, then every
 * height level of that cell, and logs its prop entries before its decor entries.
 */
using NORDEVEX.DungeonGenerator.ThemeNode;
using UnityEngine;
using XNode;

namespace NORDEVEX.DungeonGenerator.GeneratorNode
{
    [System.Serializable]
    public class FinalizeDataNode : MapGeneratorNodeBase
    {
        public override void BuildData(CallBack callBack)
        {
            base.BuildData(callBack);
        }
        public void DebugFinalizeData()
        {
            // The dump walks indices 0 to WidthRoom-1 by 0 to LenghtRoom-1, so CellData must be at
            // least that size; a 3 by 2 room visits six cells.
            int width = _finalizeData.WidthRoom;
            int lenght = _finalizeData.LenghtRoom;
            for (int i = 0; i < width; i++)
            {
                for (int j = 0; j < lenght; j++)
                {
                    CellData cellData = _finalizeData.CellData[i, j];
                    if (cellData.PropDataByHeight != null)
                    {
                        foreach (var item in cellData.PropDataByHeight)
                        {
                            CellDataByHeight cellDataByHeight = item.Value;
                            if (cellDataByHeight.propData != null && cellDataByHeight.propData.Count > 0)
                            {
                                foreach (var prop in cellDataByHeight.propData)
                                {
                                    // Logged at error level, each line reads as column, row and
                                    // height key, e.g. Prop - (2, 5, 0) for height 0 of cell
                                    // [2,5].
                                    Debug.LogError($"Prop - ({i}, {j}, {item.Key}) - {prop.propID} - Name: {prop.name}");
                                }
                            }
                            if (cellDataByHeight.decorData != null && cellDataByHeight.decorData.Count > 0)
                            {
                                foreach (var prop in cellDataByHeight.decorData)
                                {
                                    Debug.LogError($"Decor - ({i}, {j}, {item.Key}) - {prop.propID} - Name: {prop.name}");
                                }
                            }
                        }
                    }
                }
            }
        }
        public override object GetValue(NodePort port)
        {
            return null;
        }
    }
}
