/*
 * Places wall props into a room's cell grid as one step of a node chain. BuildData gets the wall
 * sides from the shared finalize data and picks theme graphs: the main room's rolled list, or else
 * the side room's single graph. For each side it gathers props from the non-trap theme containers
 * that match propID and that side. Props with a rule go first, in priority order, at positions
 * their rule returns. Props without a rule then fill the free cells along that wall at each listed
 * height by random pick. All placements are written into _finalizeData, and then base.BuildData
 * moves control on to the next node.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NORDEVEX.DungeonGenerator.ThemeNode;
using UnityEngine;
using XNode;

namespace NORDEVEX.DungeonGenerator.GeneratorNode
{
    [Serializable]
    public class GenerateWall : MapGeneratorNodeBase
    {
        /// <summary>
        /// Only theme containers whose propID equals this value supply props. Placed props are
        /// still checked and recorded under PropID.Wall.
        /// </summary>
        public PropID propID;
        /// <summary>
        /// Refilled from GetWallData on every BuildData. Sides that fail CheckCanBuildWallSide are
        /// removed from it before placement.
        /// </summary>
        public List<WallData> wallData;
        public override void BuildData(MapGeneratorNodeBase.CallBack callBack)
        {
            // With no finalize data nothing is placed, but the chain still goes on to the next
            // node.
            if (_finalizeData != null)
            {
                wallData = GetWallData(_finalizeData);
                DungeonThemeGraph sideThemeGraph = null;
                // The side room's graph serves every wall when the room is not built from
                // MainRoomFinalizeData.
                SideRoomFinalizeData sideRoomFinalizeData = _finalizeData as SideRoomFinalizeData;
                if(sideRoomFinalizeData != null)
                {
                    sideThemeGraph = sideRoomFinalizeData.RoomSideThemeGraph;
                }
                if (wallData != null && wallData.Count > 0)
                {
                    // Walks backwards so RemoveAt does not shift the next unchecked entry into the
                    // slot just visited.
                    for (int i = wallData.Count - 1; i >= 0; i--)
                    {
                        WallData data = wallData[i];
                        if (!CheckCanBuildWallSide(data))
                        {
                            wallData.RemoveAt(i);
                        }
                    }
                    if(wallData.Count > 0)
                    {
                        foreach (var data in wallData)
                        {
                            // A main room uses every graph collected into
                            // MainRoomFinalizeThemeGraph. If the cast fails, it falls through to
                            // the side graph below.
                            if (_finalizeData.IsMainRoom)
                            {
                                MainRoomFinalizeData mainRoomFinalizeData = _finalizeData as MainRoomFinalizeData;
                                if(mainRoomFinalizeData != null)
                                {
                                    GenerateWallData(data, mainRoomFinalizeData.MainRoomFinalizeThemeGraph);
                                    continue;
                                }
                            }
                            GenerateWallData(data, new List<DungeonThemeGraph>() { sideThemeGraph });
                        }
                    }
                }
            }
            base.BuildData(callBack);
        }
        
        /// <summary>
        /// The default returns the very list the finalize data holds, so removals made in BuildData
        /// also change that list.
        /// </summary>
        protected virtual List<WallData> GetWallData(FinalizeData finalizeData)
        {
            return finalizeData.wallData;
        }
        
        private bool CheckCanBuildWallSide(WallData wallData)
        {
            return true;
        }
        
        private void GenerateWallData(WallData wallData, List<DungeonThemeGraph> themeGraphs)
        {
            // Matching containers from all graphs are pooled, so one side can draw props from
            // several themes at once.
            List<Node> nodeThemeData = new List<Node>();
            foreach (var themeGraph in themeGraphs)
            {
                var allThemeContainerNode = themeGraph.nodes.FindAll((node) =>
                {
                    ThemeContainerNode themeContainerNode = node as ThemeContainerNode;
                    return themeContainerNode != null && themeContainerNode.propID == propID && themeContainerNode.wallSide == wallData.side && !themeContainerNode.isTrap;
                });
                nodeThemeData.AddRange(allThemeContainerNode);
            }
            if(nodeThemeData.Count > 0)
            {
                List<PropData> totalProp = new List<PropData>();
                foreach (var node in nodeThemeData)
                {
                    foreach(var data in (node as ThemeContainerNode).GetAllPropData())
                    {
                        PropData newPropData = data.Clone();
                        // Sets the side being built on each cloned prop, so that rule and
                        // placement checks see the wall it belongs to.
                        newPropData.wallData.wallSide = wallData.side;
                        totalProp.Add(newPropData);
                    }
                }
                //Have rule
                var propHaveRule = totalProp.FindAll((data) => data.propRule != null);
                // Ascending priority, so lower values are tried first. OrderBy is stable, so equal
                // priorities keep their gathered order.
                propHaveRule = propHaveRule.OrderBy(data => data.priority).ToList();
                if (propHaveRule.Count > 0)
                {
                    foreach (var data in propHaveRule)
                    {
                        // Rule props claim their cells before the random fill. The HavePropID
                        // check below then skips any wall slot they took.
                        GenerateWallHaveRule(wallData, data, ref _finalizeData);
                    }
                }
                // Not have rule
                var propNotHaveRule = totalProp.FindAll((data) => data.propRule == null);
                propNotHaveRule = propNotHaveRule.OrderBy(data => data.priority).ToList();
                // With no rule-free props, the wall is left with only what the rule props placed.
                if (propNotHaveRule.Count == 0)
                {
                    return;
                }
                // Ascending heights, so each cell is filled from its lowest listed level upward.
                List<int> sortHeight = wallData.height.OrderBy(height => height).ToList();
                int endX = _finalizeData.WidthRoom;
                int endY = _finalizeData.LenghtRoom;
                int startX = 0;
                int startY = 0;
                // Narrows the scan to the one edge row or column. For example, with width 5 and
                // length 4, Down gives x = 4 and y = 0..3, which is four cells. Up keeps x = 0,
                // Left keeps y = 0, and Right keeps y = 3.
                switch (wallData.side)
                {
                    case Side.Up:
                    {
                        endX = 1;
                        break;
                    }
                    case Side.Down:
                    {
                        startX = endX - 1;
                        break;
                    }
                    case Side.Left:
                    {
                        endY = 1;
                        break;
                    }
                    case Side.Right:
                    {
                        startY = endY - 1;
                        break;
                    }
                }
                for (int x = startX; x < endX; x++)
                {
                    for (int y = startY; y < endY; y++)
                    {
                        CellData cellData;
                        // Coordinates that have no cell in the room are skipped.
                        if (_finalizeData.GetCellInRoomData(x, y, out cellData))
                        {
                            for (int i = 0; i < sortHeight.Count; i++)
                            {
                                int z = sortHeight[i];
                                // A wall prop already on this side at height z, including one that
                                // spans here from another cell, leaves the slot alone.
                                if (!cellData.HavePropID(PropID.Wall, wallData.side, z))
                                {
                                    bool canSelect = false;
                                    List<PropData> copyData = new List<PropData>();
                                    copyData.AddRange(propNotHaveRule);
                                    int tryTime = 0;
                                    int index;
                                    PropData selectData;
                                    // Picks candidates without repeats until one's footprint is
                                    // free and passes CanAddWall, the candidates run out or 101
                                    // tries are made.
                                    do
                                    {
                                        index = UnityEngine.Random.Range(0, copyData.Count);
                                        selectData = copyData[index];
                                        copyData.RemoveAt(index);
                                        // The footprint must pass the room-level CanAddWall check
                                        // and the finalize data's own wall condition at this cell,
                                        // height and side.
                                        canSelect = CanAddWall(selectData.size.x, selectData.size.y, new Vector2Int(x, y)) &&
                                                    _finalizeData.CheckConditionAddWallData(PropID.Wall, selectData.size.x, selectData.size.y, selectData.size.z, new Vector3Int(x, y, z), wallData.side);
                                        tryTime++;
                                    } while (tryTime <= 100 && !canSelect && copyData.Count > 0);
                                    // If every candidate fails, this height at this cell stays
                                    // empty.
                                    if (canSelect)
                                    {
                                        GenerateWallNotHaveRule(x, y, z, selectData);
                                    }
                                }
                                
                            }
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// finalizeData is a ref alias of the _finalizeData field, so if the rule reassigns it, the
        /// later uses of _finalizeData see the new object.
        /// </summary>
        private void GenerateWallHaveRule(WallData wallData, PropData propData, ref FinalizeData finalizeData)
        {
            // The rule can veto the whole prop for this room before any position is asked for.
            if (!propData.propRule.CanSelect(finalizeData))
            {
                return;
            }
            URandom random = URandom.CreateSeeded();
            var propRule = propData.propRule;
            WallRuleBase wallRuleBase = propRule as WallRuleBase;
            if (wallRuleBase != null)
            {
                List<PropTransformData> propTransformData = new List<PropTransformData>();
                // The rule fills propTransformData with the positions and sides where it wants the
                // prop. Each one is checked below before it is placed.
                wallRuleBase.GetWallTransformRule(wallData, propData, ref finalizeData, 
                    random, out propTransformData);
                if (propTransformData.Count > 0)
                {
                    foreach (var propTransform in propTransformData)
                    {
                        // The size is reoriented for the transform's side before the footprint is
                        // checked. The rule-free path uses propData.size as it is given.
                        Vector3Int size = _finalizeData.GetSizeBySide(propData.size, propTransform.side);
                        Vector3Int startPosition = propTransform.position;
                        int width = size.x;
                        int lenght = size.y;
                        int deepth = size.z;

                        if (CanAddWall(width, lenght, new Vector2Int(startPosition.x, startPosition.y)) &&
                            _finalizeData.CheckConditionAddWallData(PropID.Wall, width, lenght, deepth,
                                startPosition, propTransform.side))
                        {
                            // Marks every cell in the width × length × depth box. Cells outside
                            // the room are skipped without notice.
                            for (int x = 0; x < width; x++)
                            {
                                for (int y = 0; y < lenght; y++)
                                {
                                    for (int z = 0; z < deepth; z++)
                                    {
                                        Vector3Int currentCell = startPosition + new Vector3Int(x, y, z);
                                        CellData cellData;
                                        if (_finalizeData.GetCellInRoomData(currentCell.x, currentCell.y, out cellData))
                                        {
                                            if(cellData.PropDataByHeight == null)
                                            {
                                                Debug.LogError($"cell({currentCell.x}, {currentCell.y}) null");
                                            }
                                            if (!cellData.PropDataByHeight.ContainsKey(currentCell.z))
                                            {
                                                cellData.PropDataByHeight.Add(currentCell.z, new CellDataByHeight(currentCell.x, currentCell.y));
                                            }
                                            // The start cell owns the prop. Every other covered
                                            // cell only records that it is filled by the prop from
                                            // another cell.
                                            if (currentCell != startPosition)
                                            {
                                                cellData.PropDataByHeight[currentCell.z].AddPropDataFromOtherCell(propData);
                                            }
                                            else
                                            {
                                                cellData.PropDataByHeight[currentCell.z].AddPropDataAtCurrentCell(propData);
                                            }
                                            // Stores the updated cell back into the room grid.
                                            _finalizeData.SetCellInRoomData(currentCell.x, currentCell.y, cellData);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Marks the prop's box, starting at (x, y, z). For example, size (2, 1, 3) at (4, 0, 1)
        /// covers x 4–5, y 0 and z 1–3. The cell (4, 0, 1) gets AddPropDataAtCurrentCell, and the
        /// other five get AddPropDataFromOtherCell.
        /// </summary>
        private void GenerateWallNotHaveRule(int x, int y, int z, PropData propData)
        {
            int width = propData.size.x;
            int lenght = propData.size.y;
            int deepth = propData.size.z;
            Vector3Int startPosition = new Vector3Int(x, y, z);
            for(int i = 0; i < width; i++)
            {
                for (int j = 0; j < lenght; j++)
                {
                    for (int k = 0; k < deepth; k++)
                    {
                        Vector3Int currentCell = startPosition + new Vector3Int(i, j, k);
                        CellData cellData;
                        if (_finalizeData.GetCellInRoomData(currentCell.x, currentCell.y, out cellData))
                        {
                            if(cellData.PropDataByHeight == null)
                            {
                                Debug.LogError($"cell({currentCell.x}, {currentCell.y}) null");
                            }
                            if (!cellData.PropDataByHeight.ContainsKey(currentCell.z))
                            {
                                cellData.PropDataByHeight.Add(currentCell.z, new CellDataByHeight(currentCell.x, currentCell.y));
                            }
                            if (currentCell != startPosition)
                            {
                                cellData.PropDataByHeight[currentCell.z].AddPropDataFromOtherCell(propData);
                            }
                            else
                            {
                                cellData.PropDataByHeight[currentCell.z].AddPropDataAtCurrentCell(propData);
                            }
                            _finalizeData.SetCellInRoomData(currentCell.x, currentCell.y, cellData);
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Only main rooms add a check here: a footprint that fails
        /// CheckConditionAddWallCorruptTrap is rejected. Every other room accepts any footprint
        /// unless a subclass overrides this.
        /// </summary>
        protected virtual bool CanAddWall(int propWidth, int propLenght, Vector2Int position)
        {
            MainRoomFinalizeData mainRoomFinalizeData = _finalizeData as MainRoomFinalizeData;
            if (mainRoomFinalizeData != null && mainRoomFinalizeData.CheckConditionAddWallCorruptTrap(propWidth, propLenght, position) == false)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The ports carry no values. They only link the order in which nodes build.
        /// </summary>
        public override object GetValue(NodePort port)
        {
            return null;
        }
    }
}
