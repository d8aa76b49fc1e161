/*
 * Places rule-driven decor into the room grid held in _finalizeData. BuildData gathers the theme
 * graphs (the list of a main room, or the single graph of a side room wrapped in a list).
 * GenerateDecorData collects non-trap Decor container nodes and keeps decor with a propRule,
 * sorted by priority. GenerateDecorHaveRule asks each rule for placements and writes the decor
 * into every cell its footprint covers, so decor placed earlier is already in the cells when later
 * decor is checked.
 */
using NORDEVEX.DungeonGenerator.ThemeNode;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using XNode;

namespace NORDEVEX.DungeonGenerator.GeneratorNode
{
    public class GenerateDecor : MapGeneratorNodeBase
    {
        public override void BuildData(CallBack callBack)
        {
            // IsMainRoom and the runtime type must agree; a main-room flag on a side-room object,
            // or the reverse, falls to the error log and no decor is placed.
            if (_finalizeData.IsMainRoom && _finalizeData is MainRoomFinalizeData mainRoomData)
            {
                GenerateDecorData(mainRoomData.MainRoomFinalizeThemeGraph);
            }
            else if (!_finalizeData.IsMainRoom && _finalizeData is SideRoomFinalizeData sideRoomData)
            {
                List<DungeonThemeGraph> roomGraphs = new List<DungeonThemeGraph>();
                roomGraphs.Add(sideRoomData.RoomSideThemeGraph);
                GenerateDecorData(roomGraphs);
            }
            else
            {
                Debug.LogError("Generate Decor : Theme Null!");
            }
            base.BuildData(callBack);
        }
        void GenerateDecorData(List<DungeonThemeGraph> themeGraphs)
        {
            List<Node> decorNode = new List<Node>();
            foreach (var themeGraph in themeGraphs)
            {
                // Trap containers and containers of other PropIDs are skipped; GetAllPropData on
                // the kept nodes re-rolls any random prop nodes each time it is called.
                List<Node> findDecorNode = themeGraph.nodes.FindAll(node => node is ThemeContainerNode themeContainerNode && themeContainerNode.propID == PropID.Decor && !themeContainerNode.isTrap);
                decorNode.AddRange(findDecorNode);
            }
            if (decorNode.Count > 0)
            {
                List<PropData> listDecorData = new List<PropData>();
                foreach (var node in decorNode)
                {
                    if (node is ThemeContainerNode themeContainerNode)
                    {
                        foreach (var decor in themeContainerNode.GetAllPropData())
                        {
                            PropData _clone = decor.Clone();
                            listDecorData.Add(_clone);
                        }
                    }
                }

                //Decor have rule
                var havePropRuleDecor = listDecorData.FindAll(data => data.propRule != null);
                // OrderBy is ascending and stable: priorities 2, 0, 1 are placed as 0, 1, 2, and
                // equal priorities keep their collection order.
                havePropRuleDecor = havePropRuleDecor.OrderBy(data => data.priority).ToList();
                if (havePropRuleDecor.Count > 0)
                {
                    foreach (var item in havePropRuleDecor)
                    {
                        GenerateDecorHaveRule(item, _finalizeData);
                    }
                }
            }
        }
        void GenerateDecorHaveRule(PropData decorData, FinalizeData finalizeData)
        {
            if (!decorData.propRule.CanSelect(finalizeData))
            {
                return;
            }
            URandom rd = URandom.CreateSeeded();

            // Only DecorRuleBase rules yield placements here; a propRule of any other type passes
            // CanSelect but places nothing.
            if (decorData.propRule is DecorRuleBase decorRule)
            {
                decorRule.GetDecorTransformRule(decorData, ref finalizeData, rd, out var transformDatas);
                if (transformDatas.Count > 0)
                {
                    foreach (var transform in transformDatas)
                    {
                        // The size, adjusted for the placement side by GetSizeBySide, supplies the
                        // box filled below: x is width, y length, z height.
                        Vector3Int _sizeBySide = _finalizeData.GetSizeBySide(decorData.size, transform.side);
                        Vector3Int _position = transform.position;


                        // The offset, rotation and side of this placement are set on a clone made
                        // per placement, and a new OffsetTransform replaces whatever the clone
                        // carried.
                        PropData _clonePropData = decorData.Clone();
                        _clonePropData.offsetTransform = new OffsetTransform
                        {
                            offsetPosition = transform.offsetPosition,
                            offsetRotation = transform.rotation,
                            side = transform.side
                        };

                        int width = _sizeBySide.x;
                        int lenght = _sizeBySide.y;
                        int height = _sizeBySide.z;
                        // canAddAtAnyCell bypasses both gates: the corrupt-trap check in
                        // CanAddDecor (main rooms only) and CheckConditionAddDecor on the full
                        // box; the 2D check drops the z of the position.
                        if (CanAddDecor(width, lenght, (Vector2Int)transform.position) || _clonePropData.canAddAtAnyCell)
                        {
                            if (decorData.canAddAtAnyCell || _finalizeData.CheckConditionAddDecor(width, lenght, height, _position))
                            {
                                for (int w = 0; w < width; w++)
                                {
                                    for (int l = 0; l < lenght; l++)
                                    {
                                        for (int h = 0; h < height; h++)
                                        {
                                            // Example: a 2x1x1 decor at (3,4,0) fills (3,4,0) as
                                            // its anchor and (4,4,0) as a covered cell; positions
                                            // where GetCellData returns false are skipped.
                                            Vector3Int newPosition = _position + new Vector3Int(w, l, h);
                                            if (_finalizeData.GetCellData(newPosition.x, newPosition.y, out var cell))
                                            {
                                                if (cell.PropDataByHeight == null)
                                                {
                                                    cell.PropDataByHeight = new Dictionary<int, CellDataByHeight>();
                                                }

                                                if (!cell.PropDataByHeight.ContainsKey(newPosition.z))
                                                {
                                                    cell.PropDataByHeight.Add(newPosition.z, new CellDataByHeight(newPosition.x, newPosition.y));
                                                }

                                                // Only the anchor cell gets the entry as its own;
                                                // every other covered cell records it as coming from
                                                // another cell.
                                                if (newPosition != _position)
                                                    cell.PropDataByHeight[newPosition.z].AddDecorDataFromOtherCell(_clonePropData);
                                                else
                                                {
                                                    cell.PropDataByHeight[newPosition.z].AddDecorDataAtCurrentCell(_clonePropData);
                                                }

                                                if (decorData.isObstacle)
                                                {
                                                    if (_finalizeData is MainRoomFinalizeData mainRoomFinalize)
                                                    {
                                                        // newPosition is already in full-map coordinates,
                                                        // like the obstacle grid.
                                                        mainRoomFinalize.SetCellObstacle(new Vector2Int(newPosition.x, newPosition.y));
                                                    }
                                                }

                                                // The edited cell is written back after each height
                                                // level, so the grid holds the dictionary and
                                                // entries added above.
                                                _finalizeData.SetCellData(newPosition.x, newPosition.y, cell);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        bool CanAddDecor(int width, int lenght, Vector2Int position)
        {
            // Side rooms have no corrupt-trap check, so the method returns true for them; for main
            // rooms the width by length area at the position must pass
            // CheckConditionAddDecorCorruptTrap.
            if (_finalizeData is MainRoomFinalizeData mainRoomFinalize1)
            {
                if (!mainRoomFinalize1.CheckConditionAddDecorCorruptTrap(width, lenght, position))
                {
                    return false;
                }
            }
            return true;
        }
        public override object GetValue(NodePort port)
        {
            return null;
        }
    }
}
