/*
 * Fills every map cell with a floor prop drawn from the main room's theme graphs, stacked at each
 * configured height. BuildData checks the preconditions, GenerateFloorAtCellNull pools the
 * candidate floor props from every theme graph and picks one at random for each cell, and
 * GenerateFloorPropNotHaveRule writes that pick into the per-height cell data. base.BuildData runs
 * in every case, so the next node still runs when this step is skipped.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using XNode;
using NORDEVEX.DungeonGenerator.ThemeNode;
using System.Linq;

namespace NORDEVEX.DungeonGenerator.GeneratorNode
{
    [Serializable]
    public class GenerateFloorFillCellNullInMap : MapGeneratorNodeBase
    {
        /// <summary>
        /// Base heights at which each floor prop is stacked; a prop with size.z of 2 placed at base
        /// 3 fills heights 3 and 4.
        /// </summary>
        public List<int> heights;

        public override void BuildData(CallBack callBack)
        {
            // All three conditions must hold; otherwise only an error is logged and the map is
            // left unchanged.
            if (_finalizeData.IsMainRoom && heights != null && heights.Count > 0
                && _finalizeData is MainRoomFinalizeData finalizeData)
            {
                GenerateFloorAtCellNull(finalizeData.MainRoomFinalizeThemeGraph);
            }
            else
            {
                Debug.LogError("GenerateFloorFillCellNullInMap : Theme Graph Null!");
            }

            base.BuildData(callBack);
        }

        private void GenerateFloorAtCellNull(List<DungeonThemeGraph> themeGraphs)
        {
            var allNodeFromCurrentTheme = new List<Node>();

            foreach (var themeGraph in themeGraphs)
            {
                // Candidates are non-trap container nodes tagged FloorFillCellNull, pooled across
                // every theme graph.
                var nodes = themeGraph.nodes.FindAll(
                    node => node is ThemeContainerNode themeNode
                            && themeNode.propID == PropID.FloorFillCellNull
                            && !themeNode.isTrap
                );

                allNodeFromCurrentTheme.AddRange(nodes);
            }

            if (allNodeFromCurrentTheme.Count > 0)
            {
                var allFloorNullPropData = new List<PropData>();
                foreach (var node in allNodeFromCurrentTheme)
                {
                    var themeNode = node as ThemeContainerNode;
                    var allPropData = themeNode.GetAllPropData();
                    foreach (PropData propData in allPropData)
                    {
                        // Cells receive the clones returned by Clone rather than the theme node's
                        // own PropData entries.
                        PropData copyPropData = propData.Clone();
                        allFloorNullPropData.Add(copyPropData);
                    }
                }

                // Only props with no placement rule and a floor type other than Elevator may fill
                // cells.
                var onlyfloorProp = allFloorNullPropData.FindAll(data => data.propRule == null && data.floorType != FloorType.Elevator);
                onlyfloorProp = onlyfloorProp.OrderBy(data => data.priority).ToList();

                if (onlyfloorProp.Count == 0)
                {
                    Debug.LogError("Floor not have rule NULL!");
                    return;
                }

                int widthMap = _finalizeData.WidthMap;
                int lenghtMap = _finalizeData.LenghtMap;

                for (int x = 0; x < widthMap; x++)
                {
                    for (int y = 0; y < lenghtMap; y++)
                    {
                        // Cells for which GetCellData reports false are skipped. Random.Range with
                        // int arguments excludes the upper bound, so with 3 candidates the index
                        // is 0, 1 or 2.
                        if (_finalizeData.GetCellData(x, y, out var cell))
                        {
                            var allProp = new List<PropData>();
                            allProp.AddRange(onlyfloorProp);
                            int randomIndex = UnityEngine.Random.Range(0, allProp.Count);
                            var propData = onlyfloorProp[randomIndex];
                            allProp.RemoveAt(randomIndex);
                            GenerateFloorPropNotHaveRule(x, y, propData, _finalizeData);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes propData over its footprint starting at (x, y), repeated at every base height.
        /// For size (2,1,1), heights [0,3] and origin (4,5), cells (4,5) and (5,5) get entries at
        /// heights 0 and 3; (4,5) is the root at both heights and gets AddPropDataAtCurrentCell,
        /// (5,5) gets AddPropDataFromOtherCell.
        /// </summary>
        private void GenerateFloorPropNotHaveRule(int x, int y, PropData propData, FinalizeData finalizeData)
        {
            int widthProp = propData.size.x;
            int lenghtProp = propData.size.y;
            int heightProp = propData.size.z;

            for (int i = 0; i < widthProp; i++)
            {
                for (int j = 0; j < lenghtProp; j++)
                {
                    for (int h = 0; h < heights.Count; h++)
                    {
                        int height = heights[h];
                        var cellRootPropPos = new Vector3Int(x, y, height);
                        for (int k = 0; k < heightProp; k++)
                        {
                            var cellPosProp = cellRootPropPos + new Vector3Int(i, j, k);
                            // x and y select the cell, and the height is the key into
                            // PropDataByHeight, whose entry is created on first use; offsets for
                            // which GetCellData returns false are dropped.
                            if (_finalizeData.GetCellData(cellPosProp.x, cellPosProp.y, out var cell))
                            {
                                if (cell.PropDataByHeight == null)
                                {
                                    Debug.LogError($"cell({cellPosProp.x}, {cellPosProp.y}) null");
                                }
                                if (!cell.PropDataByHeight.ContainsKey(cellPosProp.z))
                                {
                                    cell.PropDataByHeight.Add(cellPosProp.z, new CellDataByHeight(cellPosProp.x, cellPosProp.y));
                                }

                                if (cellPosProp != cellRootPropPos)
                                {
                                    cell.PropDataByHeight[cellPosProp.z].AddPropDataFromOtherCell(propData);
                                }
                                else
                                {
                                    cell.PropDataByHeight[cellPosProp.z].AddPropDataAtCurrentCell(propData);
                                }

                                // The updated cell is stored back after each height write.
                                _finalizeData.SetCellData((int)cellPosProp.x, (int)cellPosProp.y, cell);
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
