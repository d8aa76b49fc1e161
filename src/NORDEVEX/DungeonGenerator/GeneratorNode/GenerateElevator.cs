/*
 * Places elevator floor props in main rooms; side rooms skip generation and only reach
 * base.BuildData. GenerateElevatorData gathers non-trap Floor container nodes from every main-room
 * theme graph, keeps elevator-type prop data that has a propRule, sorts it by priority and hands
 * each one to GenerateElevatorProp. That method asks the rule for transforms, checks each
 * footprint as a Floor prop, and writes one clone into every covered cell in room coordinates,
 * while obstacle and trap marks go to the main room in full-map coordinates.
 */
using NORDEVEX.DungeonGenerator.ThemeNode;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using XNode;

namespace NORDEVEX.DungeonGenerator.GeneratorNode
{
    [System.Serializable]
    public class GenerateElevator : MapGeneratorNodeBase
    {
        public override void BuildData(CallBack callBack)
        {
            if (_finalizeData.IsMainRoom)
            {
                if (_finalizeData is MainRoomFinalizeData mainRoom)
                {
                    GenerateElevatorData(mainRoom.MainRoomFinalizeThemeGraph);
                }
            }
            base.BuildData(callBack);
        }
        void GenerateElevatorData(List<DungeonThemeGraph> themeGraphs)
        {
            List<Node> elevatorNode = new List<Node>();
            foreach (var themeGraph in themeGraphs)
            {
                List<Node> findElevatorNode = themeGraph.nodes.FindAll(node => node is ThemeContainerNode themeContainerNode && themeContainerNode.propID == PropID.Floor && !themeContainerNode.isTrap);
                elevatorNode.AddRange(findElevatorNode);
            }
            if (elevatorNode.Count > 0)
            {
                List<PropData> listElevatorData = new List<PropData>();
                foreach (var node in elevatorNode)
                {
                    if (node is ThemeContainerNode themeContainerNode)
                    {
                        foreach (var floor in themeContainerNode.GetAllPropData())
                        {
                            // Only props whose floorType is Elevator and that carry a propRule are
                            // kept; plain floor props in the same containers are ignored.
                            if (floor.floorType == FloorType.Elevator && floor.propRule != null)
                            {
                                var _clone = floor.Clone();
                                listElevatorData.Add(_clone);
                            }
                        }
                    }
                }
                // Sorted ascending by priority with a stable sort, so lower values are placed
                // first and are already written into cells when later elevators are checked.
                listElevatorData = listElevatorData.OrderBy(data => data.priority).ToList();
                if (listElevatorData.Count > 0)
                {
                    foreach (var elevator in listElevatorData)
                    {
                        GenerateElevatorProp(elevator, _finalizeData);
                    }
                }
            }
        }
        void GenerateElevatorProp(PropData trapData, FinalizeData finalizeData)
        {
            // A rule that rejects this room stops the prop before any transforms are requested.
            if (!trapData.propRule.CanSelect(finalizeData))
            {
                return;
            }
            URandom rd = URandom.CreateSeeded();
            // Any propRule type may supply transforms here; the rule receives finalizeData by ref
            // together with a fresh URandom.
            trapData.propRule.GetTransformRule(trapData, ref finalizeData, rd, out var transformDatas);

            if (transformDatas.Count > 0)
            {
                foreach (var transform in transformDatas)
                {
                    Vector3Int _sizeBySide = _finalizeData.GetSizeBySide(trapData.size, transform.side);
                    Vector3Int _position = transform.position;

                    int width = _sizeBySide.x;
                    int lenght = _sizeBySide.y;
                    int height = _sizeBySide.z;

                    // The footprint is checked as a Floor prop with Side.None, whatever side the
                    // transform carries; only if it passes is a clone made, once per transform and
                    // shared by all cells of the box.
                    if (_finalizeData.CheckConditionAddPropData(PropID.Floor, width, lenght, height, _position, Side.None))
                    {
                        PropData _clonePropData = trapData.Clone();
                        // A sided placement fixes the orientation: random transform and rotation
                        // are turned off, side and rotation come from the transform, and its
                        // offsetPosition is added to the clone's existing offset rather than
                        // replacing it.
                        if (transform.side != Side.None)
                        {
                            _clonePropData.useRandomTransform = false;
                            _clonePropData.randomRotate = false;
                            _clonePropData.offsetTransform.side = transform.side;
                            _clonePropData.offsetTransform.offsetRotation = transform.rotation;
                            _clonePropData.offsetTransform.offsetPosition += transform.offsetPosition;
                        }

                        for (int w = 0; w < width; w++)
                        {
                            for (int l = 0; l < lenght; l++)
                            {
                                for (int h = 0; h < height; h++)
                                {
                                    Vector3Int newPosition = _position + new Vector3Int(w, l, h);
                                    // Coordinates here are inside the room; a position for which
                                    // GetCellInRoomData returns false is skipped.
                                    if (_finalizeData.GetCellInRoomData(newPosition.x, newPosition.y, out var cell))
                                    {
                                        if (cell.PropDataByHeight == null)
                                        {
                                            // GetCellInRoomData never hands out a cell with a
                                            // null dictionary, so this log does not fire.
                                            Debug.LogError($"cell({newPosition.x}, {newPosition.y}) null");
                                        }

                                        // One CellDataByHeight per height key is created on first
                                        // use.
                                        if (!cell.PropDataByHeight.ContainsKey(newPosition.z))
                                        {
                                            cell.PropDataByHeight.Add(newPosition.z, new CellDataByHeight(newPosition.x, newPosition.y));
                                        }

                                        // True for every covered cell except the anchor, and
                                        // passed along to SetTrapPositionData with the trap mark.
                                        bool haveSetNoneColliderProp = false;

                                        if (newPosition != _position)
                                        {
                                            cell.PropDataByHeight[newPosition.z].AddPropDataFromOtherCell(_clonePropData);
                                            haveSetNoneColliderProp = true;
                                        }
                                        else
                                        {
                                            cell.PropDataByHeight[newPosition.z].AddPropDataAtCurrentCell(_clonePropData);
                                        }

                                        if (_finalizeData is MainRoomFinalizeData mainRoomFinalize)
                                        {
                                            if (_clonePropData.isObstacle)
                                            {
                                                // Room coordinates are shifted by AdditionSize on
                                                // both axes for the main-room grids: with
                                                // AdditionSize 2, room cell (3,4) is marked at
                                                // (5,6).
                                                mainRoomFinalize.SetCellObstacle(new Vector2Int(newPosition.x, newPosition.y) + new Vector2Int(finalizeData.AdditionSize, finalizeData.AdditionSize));
                                            }
                                            if (_clonePropData.IsTrap)
                                            {
                                                mainRoomFinalize.SetTrapPositionData(new Vector2Int(newPosition.x, newPosition.y) + new Vector2Int(_finalizeData.AdditionSize, _finalizeData.AdditionSize), _clonePropData, haveSetNoneColliderProp);
                                            }
                                        }

                                        // Writes the edited cell back after each height level so
                                        // the room grid holds the new entries.
                                        _finalizeData.SetCellInRoomData(newPosition.x, newPosition.y, cell);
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
