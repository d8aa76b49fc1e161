/*
 * Picks the floor tiles for one room's cell grid and writes them into the room data before the
 * generator step completes. BuildData hands the room's theme graphs to GenerateFloorData, which
 * collects the floor entries of every non-trap floor container. It first places the rule-driven
 * entries, lowest priority value first, through GenerateFloorPropHaveRule. It then fills each
 * remaining in-room cell with one randomly chosen rule-free entry through
 * GenerateFloorPropNotHaveRule. Both placers write into the shared _finalizeData and, for main
 * rooms only, also record obstacle and trap cells.
 */
using NORDEVEX.DungeonGenerator.ThemeNode;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using XNode;

namespace NORDEVEX.DungeonGenerator.GeneratorNode
{
    [System.Serializable]
    public class GenerateFloor : MapGeneratorNodeBase
    {
        /// <summary>
        /// Floors run for both main and side rooms; a missing or mismatched graph is logged, but
        /// the callback still fires.
        /// </summary>
        public override void BuildData(CallBack callBack)
        {
            if (_finalizeData.IsMainRoom && _finalizeData is MainRoomFinalizeData mainRoomData)
            {
                // Main rooms pass their whole list of theme graphs, while side rooms wrap their
                // single graph in a one-item list. This lets GenerateFloorData handle both kinds
                // of room the same way.
                GenerateFloorData(mainRoomData.MainRoomFinalizeThemeGraph);
            }
            else if (!_finalizeData.IsMainRoom && _finalizeData is SideRoomFinalizeData sideRoomData)
            {
                List<DungeonThemeGraph> roomGraphs = new List<DungeonThemeGraph>();
                roomGraphs.Add(sideRoomData.RoomSideThemeGraph);
                GenerateFloorData(roomGraphs);
            }
            else
            {
                Debug.LogError("Generate Floor : Theme Graph Null!");
            }
            base.BuildData(callBack);
        }
        void GenerateFloorData(List<DungeonThemeGraph> themeGraphs)
        {
            // Floor containers are gathered across all graphs into one pool, and the same
            // container found in two graphs is kept twice.
            List<Node> listFloorNode = new List<Node>();
            foreach (var themeGraph in themeGraphs)
            {
                // Trap floor containers are skipped; trap and elevator entries inside other
                // containers are filtered below.
                List<Node> findFloorNode = themeGraph.nodes.FindAll(node => node is ThemeContainerNode themeContainerNode && themeContainerNode.propID == PropID.Floor && !themeContainerNode.isTrap);
                listFloorNode.AddRange(findFloorNode);
            }
            // With no floor containers in any graph, neither placement pass runs and the room gets
            // no floors from this step.
            if (listFloorNode.Count > 0)
            {
                List<PropData> listFloorData = new List<PropData>();
                foreach (var node in listFloorNode)
                {
                    if (node is ThemeContainerNode themeContainerNode)
                    {
                        foreach (var floor in themeContainerNode.GetAllPropData())
                        {
                            // Elevators are left to the elevator step and traps are not placed
                            // here.
                            if (floor.floorType != FloorType.Elevator && !floor.IsTrap)
                            {
                                // Both placement passes work on these clones rather than on the
                                // entries stored in the graph.
                                var _clone = floor.Clone();
                                listFloorData.Add(_clone);
                            }
                        }
                    }
                }
                //Floor have rule
                var havePropRuleFloor = listFloorData.FindAll(data => data.propRule != null);
                // OrderBy is a stable ascending sort, so lower priority values are placed first
                // and ties keep graph order; for example, priorities 2, 0, 1 run as 0, 1, 2.
                havePropRuleFloor = havePropRuleFloor.OrderBy(data => data.priority).ToList();
                if (havePropRuleFloor.Count > 0)
                {
                    foreach (var floor in havePropRuleFloor)
                    {
                        // Rule-driven floors are placed first so the per-cell fill below only
                        // covers cells still lacking a floor.
                        GenerateFloorPropHaveRule(floor, ref _finalizeData);
                    }
                }
                // The rule-free pool is built from the same cloned list, so every entry lands in
                // exactly one of the two passes.
                var floorNoRule = listFloorData.FindAll(data => data.propRule == null);
                floorNoRule = floorNoRule.OrderBy(data => data.priority).ToList();
                // When every floor has a rule, cells the rule pass did not cover stay without a
                // floor.
                if (floorNoRule.Count == 0)
                {
                    return;
                }
                // Every in-room cell without a floor gets one random rule-free floor entry.
                int width = _finalizeData.WidthRoom;
                int lenght = _finalizeData.LenghtRoom;
                // The loop scans the room grid from (0,0) upward. A multi-cell floor stamped at an
                // earlier cell can therefore fill cells that the scan reaches later, and those
                // cells are skipped when HavePropID reports a floor.
                for (int w = 0; w < width; w++)
                {
                    for (int l = 0; l < lenght; l++)
                    {
                        if (_finalizeData.GetCellInRoomData(w, l, out var cell) && !cell.HavePropID(PropID.Floor))
                        {
                            bool canGen = false;
                            var cacheFloor = new List<PropData>();
                            // Each cell gets a fresh copy of the pool, so removing tried
                            // candidates never shrinks the choices for the next cell.
                            cacheFloor.AddRange(floorNoRule);

                            int count = 0;
                            int random;
                            PropData floor;

                            // Picks candidates without repeats until one's footprint fits, the
                            // candidates run out or 101 attempts are made; the last one is kept
                            // even if none passed.
                            do
                            {
                                // Unity's integer Random.Range excludes the upper bound. The list
                                // is never empty here: the pool is non-empty on the first try, and
                                // the loop only repeats while entries remain.
                                random = Random.Range(0, cacheFloor.Count);
                                floor = cacheFloor[random];
                                cacheFloor.RemoveAt(random);
                                // The check uses the unrotated footprint, size.x by size.y, one
                                // layer high, at height 0. With three candidates where the first
                                // two fail, the list shrinks from 3 to 0 and the third is placed.
                                canGen = _finalizeData.CheckConditionAddPropData(PropID.Floor, floor.size.x, floor.size.y, 1, new Vector3Int(w, l, 0), Side.None);
                                count++;
                            } while (count <= 100 && canGen == false && cacheFloor.Count > 0);

                            // The floor is placed whether or not the check passed.
                            GenerateFloorPropNotHaveRule(w, l, floor, _finalizeData);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Places one rule-driven floor definition on every transform its rule returns, checking
        /// the footprint first.
        /// </summary>
        void GenerateFloorPropHaveRule(PropData floorData, ref FinalizeData finalizeData)
        {
            // finalizeData is passed by ref from _finalizeData, so both names refer to the same
            // storage throughout this method. A rule that cannot select skips its floor entirely.
            if (!floorData.propRule.CanSelect(finalizeData))
            {
                return;
            }
            // Each rule-driven floor definition gets its own newly seeded generator for its rule.
            URandom rd = URandom.CreateSeeded();

            // The rule produces every target transform for this floor at once, and an empty result
            // places nothing.
            floorData.propRule.GetTransformRule(floorData, ref finalizeData, rd, out var transformDatas);

            if (transformDatas.Count > 0)
            {
                foreach (var transform in transformDatas)
                {
                    // Sided placements rotate the footprint, which may swap width and length.
                    Vector3Int _sizeBySide = _finalizeData.GetSizeBySide(floorData.size, transform.side);
                    Vector3Int _position = transform.position;

                    int width = _sizeBySide.x;
                    int lenght = _sizeBySide.y;
                    int height = _sizeBySide.z;

                    // The check uses the side-rotated footprint at the transform's position; a
                    // failing transform is skipped while the others are still tried.
                    if (_finalizeData.CheckConditionAddPropData(PropID.Floor, width, lenght, height, _position, Side.None))
                    {
                        // One clone is made per accepted transform and is shared by every cell of
                        // that footprint.
                        PropData _clonePropData = floorData.Clone();
                        // A sided placement turns off random transforms and takes the rule's side
                        // and rotation, adding its offset to the clone's own.
                        if (transform.side != Side.None)
                        {
                            _clonePropData.useRandomTransform = false;
                            _clonePropData.randomRotate = false;
                            _clonePropData.offsetTransform.side = transform.side;
                            _clonePropData.offsetTransform.offsetRotation = transform.rotation;
                            _clonePropData.offsetTransform.offsetPosition += transform.offsetPosition;
                        }

                        // Every cell of the footprint is stamped relative to the transform's
                        // position. For example, size (2,1,1) at (3,4,0) covers (3,4,0) as the
                        // origin and (4,4,0).
                        for (int w = 0; w < width; w++)
                        {
                            for (int l = 0; l < lenght; l++)
                            {
                                for (int h = 0; h < height; h++)
                                {
                                    Vector3Int newPosition = _position + new Vector3Int(w, l, h);
                                    // Footprint cells that fall outside the room are left out,
                                    // while the cells inside it still receive the floor.
                                    if (_finalizeData.GetCellInRoomData(newPosition.x, newPosition.y, out var cell))
                                    {
                                        // GetCellInRoomData never hands out a cell with a null
                                        // dictionary, so this log does not fire.
                                        if (cell.PropDataByHeight == null)
                                        {
                                            Debug.LogError($"cell({newPosition.x}, {newPosition.y}) null");
                                        }

                                        // A height layer is created on first use, so the indexer
                                        // below always finds an entry for newPosition.z.
                                        if (!cell.PropDataByHeight.ContainsKey(newPosition.z))
                                        {
                                            cell.PropDataByHeight.Add(newPosition.z, new CellDataByHeight(newPosition.x, newPosition.y));
                                        }

                                        bool haveSetNoneColliderProp = false;

                                        // Covered cells other than the origin mark the trap entry
                                        // as one that should not get its own collider.
                                        if (newPosition != _position)
                                        {
                                            cell.PropDataByHeight[newPosition.z].AddPropDataFromOtherCell(_clonePropData);
                                            haveSetNoneColliderProp = true;
                                        }
                                        else
                                        {
                                            // Only the origin cell holds the floor as its own
                                            // entry; the other covered cells get it through
                                            // AddPropDataFromOtherCell.
                                            cell.PropDataByHeight[newPosition.z].AddPropDataAtCurrentCell(_clonePropData);
                                        }

                                        // Obstacle and trap bookkeeping happens only for main
                                        // rooms, in a grid shifted by AdditionSize on both axes.
                                        // For example, with AdditionSize 2, cell (3,4) is recorded
                                        // at (5,6).
                                        if (_finalizeData is MainRoomFinalizeData mainRoomFinalize)
                                        {
                                            if (_clonePropData.isObstacle)
                                            {
                                                mainRoomFinalize.SetCellObstacle(new Vector2Int(newPosition.x, newPosition.y) + new Vector2Int(finalizeData.AdditionSize, finalizeData.AdditionSize));
                                            }
                                            if (_clonePropData.IsTrap)
                                            {
                                                mainRoomFinalize.SetTrapPositionData(new Vector2Int(newPosition.x, newPosition.y) + new Vector2Int(_finalizeData.AdditionSize, _finalizeData.AdditionSize), _clonePropData, haveSetNoneColliderProp);
                                            }
                                        }

                                        // The updated cell is written back so the room grid holds
                                        // the added floor entry.
                                        _finalizeData.SetCellInRoomData(newPosition.x, newPosition.y, cell);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Stamps an unrotated floor at height 0 from the given cell, with no placement check of
        /// its own.
        /// </summary>
        void GenerateFloorPropNotHaveRule(int x, int y, PropData floorData, FinalizeData finalizeData)
        {
            // The size is used as is, with no rotation by side.
            int width = floorData.size.x;
            int lenght = floorData.size.y;
            int height = floorData.size.z;
            // The footprint always starts at height 0 from the scanned cell. For example, size
            // (1,2,1) at (0,0) covers (0,0) as the origin and (0,1).
            Vector3Int _position = new Vector3Int(x, y, 0);

            for (int w = 0; w < width; w++)
            {
                for (int l = 0; l < lenght; l++)
                {
                    for (int h = 0; h < height; h++)
                    {
                        Vector3Int newPosition = _position + new Vector3Int(w, l, h);
                        if (_finalizeData.GetCellInRoomData(newPosition.x, newPosition.y, out var cell))
                        {
                            if (cell.PropDataByHeight == null)
                            {
                                Debug.LogError($"cell({newPosition.x}, {newPosition.y}) null");
                            }

                            // As in the rule pass, a missing height layer is created before the
                            // indexer reads it.
                            if (!cell.PropDataByHeight.ContainsKey(newPosition.z))
                            {
                                cell.PropDataByHeight.Add(newPosition.z, new CellDataByHeight(newPosition.x, newPosition.y));
                            }

                            bool haveSetNoneColliderProp = false;

                            // Cells other than the origin get the floor through
                            // AddPropDataFromOtherCell, and the flag is passed on to any trap
                            // record.
                            if (newPosition != _position)
                            {
                                cell.PropDataByHeight[newPosition.z].AddPropDataFromOtherCell(floorData);
                                haveSetNoneColliderProp = true;
                            }
                            else
                            {
                                // The same PropData instance from floorNoRule is placed on every
                                // cell without cloning, so all those cells share one object.
                                cell.PropDataByHeight[newPosition.z].AddPropDataAtCurrentCell(floorData);
                            }

                            // The same main-room obstacle and trap bookkeeping as the rule pass,
                            // using the AdditionSize-shifted coordinates.
                            if (_finalizeData is MainRoomFinalizeData mainRoomFinalize)
                            {
                                if (floorData.isObstacle)
                                {
                                    mainRoomFinalize.SetCellObstacle(new Vector2Int(newPosition.x, newPosition.y) + new Vector2Int(finalizeData.AdditionSize, finalizeData.AdditionSize));
                                }
                                if (floorData.IsTrap)
                                {
                                    mainRoomFinalize.SetTrapPositionData(new Vector2Int(newPosition.x, newPosition.y) + new Vector2Int(_finalizeData.AdditionSize, _finalizeData.AdditionSize), floorData, haveSetNoneColliderProp);
                                }
                            }

                            // Without this write-back the room grid would not pick up the floor
                            // added to the cell.
                            _finalizeData.SetCellInRoomData(newPosition.x, newPosition.y, cell);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// No output of its own is computed; port values come from the base node.
        /// </summary>
        public override object GetValue(NodePort port)
        {
            return base.GetValue(port);
        }

    }
}
