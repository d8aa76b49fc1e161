/*
 * Places trap props into the main room. GenerateTrapData gathers trap prop data from the main
 * room's theme graphs, ConfigTrap rolls which trap types appear and how many of each, and each
 * resulting entry is placed by GenerateTrapFloorProp or GenerateTrapDecor according to its prop
 * ID. Both placers ask the prop's rule for candidate transforms, check the footprint, write the
 * prop into every footprint cell and record obstacle cells on MainRoomFinalizeData, with the floor
 * placer also recording trap positions. For side rooms BuildData only calls base.BuildData.
 */
using NORDEVEX.DungeonGenerator.ThemeNode;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using XNode;

namespace NORDEVEX.DungeonGenerator.GeneratorNode
{
    [Serializable]
    public class GenerateTrap : MapGeneratorNodeBase
    {
        public override void BuildData(CallBack callBack)
        {
            // Traps are generated only for main rooms backed by MainRoomFinalizeData.
            if (_finalizeData.IsMainRoom)
            {
                if (_finalizeData is MainRoomFinalizeData mainRoomFinalizeData)
                {
                    GenerateTrapData(mainRoomFinalizeData, mainRoomFinalizeData.MainRoomFinalizeThemeGraph);
                }
            }

            base.BuildData(callBack);
        }

        private void GenerateTrapData(MainRoomFinalizeData mainRoomFinalizeData, List<DungeonThemeGraph> themeGraphs)
        {
            var allNodeFromCurrentTheme =  new List<Node>();

            foreach (var themeGraph in themeGraphs)
            {
                // Every trap container node is taken whatever its prop ID; prop entries not
                // flagged IsTrap are dropped below.
                var nodes = themeGraph.nodes.FindAll(
                                            node => node is ThemeContainerNode themeNode
                                                    && themeNode.isTrap);

                allNodeFromCurrentTheme.AddRange(nodes);
            }

            if (allNodeFromCurrentTheme.Count > 0)
            {
                var allTrapData = new List<PropData>();
                foreach (var node in allNodeFromCurrentTheme)
                {
                    var themeNode = node as ThemeContainerNode;
                    var allPropData = themeNode.GetAllPropData();
                    foreach (PropData propData in allPropData)
                    {
                        if (!propData.IsTrap)
                        {
                            continue;
                        }
                        PropData copyPropData = propData.Clone();
                        allTrapData.Add(copyPropData);
                    }
                }

                // Trap props need a rule because placement positions come from it. This priority
                // order does not last: ConfigTrap rebuilds the list and renumbers priority.
                allTrapData = allTrapData.FindAll(data => data.propRule != null);
                allTrapData = allTrapData.OrderBy(data => data.priority).ToList();

                // config data trap
                ConfigTrap(ref allTrapData, mainRoomFinalizeData.NumberTrapData, mainRoomFinalizeData.NumberTrapType);

                if (allTrapData.Count > 0)
                {
                    // Entries are placed in ConfigTrap order; props other than Floor and Decor are
                    // ignored.
                    foreach (var trapData in allTrapData)
                    {
                        if (trapData.propID == PropID.Floor)
                        {
                            GenerateTrapFloorProp(trapData, _finalizeData);
                        }
                        else if (trapData.propID == PropID.Decor)
                        {
                            GenerateTrapDecor(trapData, _finalizeData);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Groups trap props by trapType, keeping their list order within each group.
        /// </summary>
        private Dictionary<TrapType, List<PropData>> GetTrapByType(List<PropData> allTrapData)
        {
            var dictTrapData = new Dictionary<TrapType, List<PropData>>();
            foreach (PropData trap in allTrapData)
            {
                if (dictTrapData.ContainsKey(trap.trapType))
                {
                    dictTrapData[trap.trapType].Add(trap);
                }
                else
                {
                    dictTrapData.Add(trap.trapType, new List<PropData>{trap});
                }
            }

            return dictTrapData;
        }

        /// <summary>
        /// Uses the first NumberTrapData entry of that type and rolls a count from its min to max
        /// inclusive, so (2,4) gives 2, 3 or 4; a type without an entry yields 0.
        /// </summary>
        private int GetNumberTrapPerType(List<NumberTrapData> numberTrapData, TrapType trapType)
        {
            int indexNumberTrapData = numberTrapData.FindIndex(x => x.trapType == trapType);
            if (indexNumberTrapData != -1)
            {
                var trapData = numberTrapData[indexNumberTrapData];
                var minNumber = trapData.minMaxNumber.x;
                var maxNumber = numberTrapData[indexNumberTrapData].minMaxNumber.y;
                return UnityEngine.Random.Range(minNumber, maxNumber + 1);
            }

            return 0;
        }

        /// <summary>
        /// Replaces allTrapData with the traps to place and how many of each. Only NumberTrapData
        /// entries whose type has prop data take part; each must pass its own chance roll, then at
        /// most numberType survivors are picked. Each picked entry adds a rolled count to its
        /// type's budget, so two picked entries of one type add up.
        /// </summary>
        private void ConfigTrap(ref List<PropData> allTrapData, List<NumberTrapData> numberTrapData, int numberType)
        {
            Dictionary<TrapType, List<PropData>> allTrapDataByType = GetTrapByType(allTrapData);
            List<TrapType> allTrapType = allTrapDataByType.Keys.ToList();
            var urandom = URandom.CreateSeeded();

            var numberTrapDataTypeHaveData = numberTrapData.FindAll(trap => allTrapDataByType.ContainsKey(trap.trapType));
            // Iterates backwards so RemoveAt does not shift entries still to be checked.
            for (int i = numberTrapDataTypeHaveData.Count - 1; i >= 0; i--)
            {
                if (!urandom.Chancef(numberTrapDataTypeHaveData[i].chance))
                {
                    numberTrapDataTypeHaveData.RemoveAt(i);
                }
            }

            // The pick count is capped both by numberType and by how many entries survived the
            // chance rolls.
            int pickTimes = Mathf.Min(numberTrapDataTypeHaveData.Count, numberType);
            var listNumberTrapSuccessPick = RGUtility.RandomPick(urandom, numberTrapDataTypeHaveData, pickTimes);
            var listTrapType = new Dictionary<TrapType, int>();
            for (int i = 0; i < listNumberTrapSuccessPick.Count; i++)
            {
                var type = listNumberTrapSuccessPick[i].trapType;
                var trapNumber = GetNumberTrapPerType(numberTrapData, type);
                if (listTrapType.ContainsKey(type))
                {
                    listTrapType[type] += trapNumber;
                }
                else
                {
                    listTrapType.Add(type, trapNumber);
                }
            }

            allTrapData.Clear();
            var priority = 0;
            // Each type's budget is shared out over its props in order, each prop taking a random
            // 1 to remaining count. With budget 5 and three props, rolls of 3 then 2 give counts 3
            // and 2 and leave the third prop out. priority grows across all types, fixing
            // placement order.
            foreach (var trapTypeNumber in listTrapType)
            {
                var type = trapTypeNumber.Key;
                var trapNumber = trapTypeNumber.Value;
                var dataTraps = allTrapDataByType[type];
                for (int i = 0; i < dataTraps.Count; i++)
                {
                    if (trapNumber <= 0)
                    {
                        break;
                    }

                    var trap = dataTraps[i];
                    var randomNumber = UnityEngine.Random.Range(1, trapNumber + 1);
                    trapNumber -= randomNumber;
                    // The count is stored as the one-wide range (n, n+1).
                    trap.randomNumber = new Vector2Int(randomNumber, randomNumber + 1);
                    trap.priority = priority;
                    allTrapData.Add(trap);
                    priority += 1;
                }
            }
        }

        /// <summary>
        /// Places a copy of the trap at each candidate the rule returns whose footprint passes
        /// CheckConditionAddPropData; nothing is placed when CanSelect fails. Positions are
        /// room-local, read and written through GetCellInRoomData and SetCellInRoomData.
        /// </summary>
        private void GenerateTrapFloorProp(PropData trapData, FinalizeData finalizeData)
        {
            if (!trapData.propRule.CanSelect(finalizeData))
            {
                return;
            }
            var urandom = URandom.CreateSeeded();

            trapData.propRule.GetTransformRule(trapData,
                                             ref finalizeData,
                                            urandom,
                                            out List<PropTransformData> result);

            if (result.Count > 0)
            {
                foreach (var transformData in result)
                {
                    // GetSizeBySide gives the footprint for the transform's side; the transform
                    // position is its first corner.
                    var sizeRoomProp = _finalizeData.GetSizeBySide(trapData.size, transformData.side);
                    var rootRoomPropPos = transformData.position;

                    var width = sizeRoomProp.x;
                    var lenght = sizeRoomProp.y;
                    var height = sizeRoomProp.z;

                    // The check is always made for PropID.Floor with Side.None, whatever the
                    // transform's side.
                    var canAddTrapProp = _finalizeData.CheckConditionAddPropData(
                                                PropID.Floor,
                                                width,
                                                lenght,
                                                height,
                                                rootRoomPropPos,
                                                Side.None);

                    if (canAddTrapProp)
                    {
                        // A fresh clone per placement, so each placement carries its own transform
                        // settings, shared by all of its cells.
                        PropData copyPropData = trapData.Clone();
                        // if have transform
                        if (transformData.side != Side.None)
                        {
                            // A side from the rule fixes orientation, so random transform and
                            // rotation are turned off and the rule's offset is added to the prop's
                            // existing offset.
                            copyPropData.useRandomTransform = false;
                            copyPropData.randomRotate = false;
                            copyPropData.offsetTransform.side = transformData.side;
                            copyPropData.offsetTransform.offsetRotation = transformData.rotation;
                            copyPropData.offsetTransform.offsetPosition += transformData.offsetPosition;
                        }

                        for (int i = 0; i < width; i++)
                        {
                            for (int j = 0; j < lenght; j++)
                            {
                                for (int k = 0; k < height; k++)
                                {
                                    var cellPosProp = rootRoomPropPos + new Vector3Int(i, j, k);
                                    if (_finalizeData.GetCellInRoomData(cellPosProp.x, cellPosProp.y, out var cell))
                                    {
                                        if (cell.PropDataByHeight == null)
                                        {
                                            Debug.LogError($"cell({cellPosProp.x}, {cellPosProp.y}) null");
                                        }
                                        if (!cell.PropDataByHeight.ContainsKey(cellPosProp.z))
                                        {
                                            cell.PropDataByHeight.Add(cellPosProp.z, new CellDataByHeight(cellPosProp.x, cellPosProp.y));
                                        }

                                        bool isOtherCellTrap = false;
                                        // The root cell holds the prop as its own; other footprint
                                        // cells hold it as coming from the root and are flagged as
                                        // other-cell trap positions.
                                        if (cellPosProp != rootRoomPropPos)
                                        {
                                            cell.PropDataByHeight[cellPosProp.z].AddPropDataFromOtherCell(copyPropData);
                                            isOtherCellTrap = true;
                                        }
                                        else
                                        {
                                            cell.PropDataByHeight[cellPosProp.z].AddPropDataAtCurrentCell(copyPropData);
                                        }

                                        // Obstacle and trap positions are recorded in map
                                        // coordinates, the room-local cell plus AdditionSize on
                                        // both axes: room cell (2,3) with AdditionSize 3 becomes
                                        // (5,6).
                                        if (_finalizeData is MainRoomFinalizeData mainRoomFinalizeData)
                                        {
                                            if (copyPropData.isObstacle)
                                            {
                                                mainRoomFinalizeData.SetCellObstacle(new Vector2Int(cellPosProp.x, cellPosProp.y) + new Vector2Int(finalizeData.AdditionSize, finalizeData.AdditionSize));
                                            }

                                            if (copyPropData.IsTrap)
                                            {
                                                mainRoomFinalizeData.SetTrapPositionData(new Vector2Int(cellPosProp.x, cellPosProp.y) + new Vector2Int(_finalizeData.AdditionSize, _finalizeData.AdditionSize),
                                                                                        copyPropData,
                                                                                        isOtherCellTrap);
                                            }
                                        }

                                        _finalizeData.SetCellInRoomData(cellPosProp.x, cellPosProp.y, cell);
                                    }
                                }
                            }
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Decor traps are placed only when the rule is a DecorRuleBase. Each placement gets a
        /// clone whose offset transform is replaced by the rule's values rather than added to, and
        /// canAddAtAnyCell skips the CheckConditionAddDecor footprint test.
        /// </summary>
        private void GenerateTrapDecor(PropData trapData, FinalizeData finalizeData)
        {
            if (!trapData.propRule.CanSelect(finalizeData))
            {
                return;
            }
            var urandom = URandom.CreateSeeded();

            if (trapData.propRule is DecorRuleBase decorRuleBase)
            {
                decorRuleBase.GetDecorTransformRule(trapData,
                                                ref finalizeData,
                                                urandom,
                                                out List<PropTransformData> result);

                if (result.Count > 0)
                {
                    foreach (var transformData in result)
                    {
                        var sizeRoomProp = _finalizeData.GetSizeBySide(trapData.size, transformData.side);
                        var rootRoomPropPos = transformData.position;

                        PropData copyPropData = trapData.Clone();
                        copyPropData.offsetTransform = new OffsetTransform
                        {
                            offsetPosition = transformData.offsetPosition,
                            offsetRotation = transformData.rotation,
                            side = transformData.side
                        };

                        var width = sizeRoomProp.x;
                        var lenght = sizeRoomProp.y;
                        var height = sizeRoomProp.z;


                        var canAdd = trapData.canAddAtAnyCell || _finalizeData.CheckConditionAddDecor(width, lenght, height, rootRoomPropPos);

                        if (canAdd)
                        {
                            for (int i = 0; i < width; i++)
                            {
                                for (int j = 0; j < lenght; j++)
                                {
                                    for (int k = 0; k < height; k++)
                                    {
                                        var cellPosProp = rootRoomPropPos + new Vector3Int(i, j, k);
                                        // Unlike the floor path, cells are looked up with
                                        // GetCellData, a missing PropDataByHeight dictionary is
                                        // created, and the obstacle position is passed without
                                        // adding AdditionSize.
                                        if (_finalizeData.GetCellData(cellPosProp.x, cellPosProp.y, out var cell))
                                        {
                                            if (cell.PropDataByHeight == null)
                                            {
                                                cell.PropDataByHeight = new Dictionary<int, CellDataByHeight>();
                                            }
                                            if (!cell.PropDataByHeight.ContainsKey(cellPosProp.z))
                                            {
                                                cell.PropDataByHeight.Add(cellPosProp.z, new CellDataByHeight(cellPosProp.x, cellPosProp.y));
                                            }

                                            // Root and other footprint cells are recorded through
                                            // the decor variants of the add methods.
                                            if (cellPosProp != rootRoomPropPos)
                                            {
                                                cell.PropDataByHeight[cellPosProp.z].AddDecorDataFromOtherCell(copyPropData);
                                            }
                                            else
                                            {
                                                cell.PropDataByHeight[cellPosProp.z].AddDecorDataAtCurrentCell(copyPropData);
                                            }

                                            if (trapData.isObstacle && _finalizeData is MainRoomFinalizeData mainRoomFinalizeData)
                                            {
                                                mainRoomFinalizeData.SetCellObstacle(new Vector2Int(cellPosProp.x, cellPosProp.y));
                                            }

                                            _finalizeData.SetCellData((int)cellPosProp.x, (int)cellPosProp.y, cell);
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
}
