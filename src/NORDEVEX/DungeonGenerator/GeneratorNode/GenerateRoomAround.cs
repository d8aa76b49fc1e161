/*
 * Builds the ring of side rooms in the margin around the main room. SplitMap turns each requested
 * side into a border strip, CreateDataRoomAround cuts each strip into randomly sized rooms and,
 * for a main room, builds every room by running roomSideGeneratorGraph with a rolled side-room
 * theme, and SetDataCellDirty then marks the cells under those rooms dirty. The steps must run in
 * that order because each reads the roomSideAroundData list the previous one fills. Theme graphs
 * load through Addressables, and their handles are cached on the main room's finalize data so
 * rooms sharing a theme reuse one handle.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using XNode;
using NORDEVEX.DungeonGenerator.ThemeNode;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace NORDEVEX.DungeonGenerator.GeneratorNode
{
    [Serializable]
    public class GenerateRoomAround : MapGeneratorNodeBase
    {
        /// <summary>
        /// Graph run once per side room; it needs a GenerateRoomLayout node to initialise and a
        /// FinalizeDataNode to read the result from, otherwise that room yields no data.
        /// </summary>
        public MapGeneratorGraph roomSideGeneratorGraph;

        /// <summary>
        /// Width (x) and length (y) bounds for each side room, used for any side without an entry
        /// in roomSideRandomData.
        /// </summary>
        public Vector2Int minSizeDefault;
        public Vector2Int maxSizeDefault;

        /// <summary>
        /// Sides that receive rooms; a side listed twice produces two strips over the same area.
        /// </summary>
        public List<Side> side;

        /// <summary>
        /// Rebuilt by SplitMap on every BuildData, so any values set beforehand are replaced.
        /// </summary>
        public List<RoomSideAroundData> roomSideAroundData;
        public List<RoomSideRandomData> roomSideRandomData;

        public override void BuildData(CallBack callBack)
        {
            GenerateRoomSideAround();
            base.BuildData(callBack);
        }

        private void GenerateRoomSideAround()
        {
            var widthMap = _finalizeData.WidthMap;
            var lenghtMap = _finalizeData.LenghtMap;
            var additionSize = _finalizeData.AdditionSize;
            var tileSize = _finalizeData.TileSize;
            SplitMap(additionSize, widthMap, lenghtMap);
            CreateDataRoomAround();
            SetDataCellDirty();
        }

        /// <summary>
        /// Each strip is a rectangle from startPos to endPos in map cells, with additionSize as the
        /// margin depth. For widthMap 20, lenghtMap 30 and additionSize 3: Up runs (0,0) to (2,30),
        /// Down (18,0) to (20,28), Left (2,0) to (18,2) and Right (2,28) to (20,30).
        /// </summary>
        private void SplitMap(int additionSize, int widthMap, int lenghtMap)
        {
            roomSideAroundData = new List<RoomSideAroundData>();

            foreach (var sideValue in side)
            {
                switch (sideValue)
                {
                    case Side.Up:
                        roomSideAroundData.Add(
                            new RoomSideAroundData
                            {
                                side = Side.Up,
                                startPos = new Vector2Int(0, 0),
                                endPos = new Vector2Int(additionSize - 1, lenghtMap),
                                dataEachRoom = new List<DataEachRoom>(),
                            });
                        break;
                    case Side.Down:
                        roomSideAroundData.Add(
                            new RoomSideAroundData
                            {
                                side = Side.Down,
                                startPos = new Vector2Int(widthMap - additionSize + 1, 0),
                                endPos = new Vector2Int(widthMap, lenghtMap - additionSize + 1),
                                dataEachRoom = new List<DataEachRoom>(),
                            });
                        break;
                    case Side.Left:
                        roomSideAroundData.Add(
                            new RoomSideAroundData
                            {
                                side = Side.Left,
                                startPos = new Vector2Int(additionSize - 1, 0),
                                endPos = new Vector2Int(widthMap - additionSize + 1, additionSize - 1),
                                dataEachRoom = new List<DataEachRoom>(),
                            });
                        break;
                    case Side.Right:
                        roomSideAroundData.Add(
                            new RoomSideAroundData
                            {
                                side = Side.Right,
                                startPos = new Vector2Int(additionSize - 1, lenghtMap - additionSize + 1),
                                endPos = new Vector2Int(widthMap, lenghtMap),
                                dataEachRoom = new List<DataEachRoom>(),
                            });
                        break;
                }
            }
        }

        private void CreateDataRoomAround()
        {
            if (roomSideAroundData == null || roomSideAroundData.Count == 0)
                return;

            for (int i = 0; i < roomSideAroundData.Count; i++)
            {
                // width is the extent along which rooms are lined up: along y for Up and Down
                // strips, along x for Left and Right.
                var roomSide = roomSideAroundData[i];
                var width = roomSide.endPos.x - roomSide.startPos.x;
                var lenght = roomSide.endPos.y;
                var start = roomSide.startPos.y;
                switch (roomSide.side)
                {
                    case Side.Up:
                        width = roomSide.endPos.y - roomSide.startPos.y;
                        lenght = roomSide.endPos.x;
                        start = roomSide.startPos.x;
                        break;
                    case Side.Down:
                        width = roomSide.endPos.y - roomSide.startPos.y;
                        lenght = roomSide.endPos.x;
                        start = roomSide.startPos.x;
                        break;
                    case Side.Left:
                        break;
                    case Side.Right:
                        break;
                }

                var minSize = minSizeDefault;
                var maxSize = maxSizeDefault;
                var minPosition = Vector3Int.zero;
                var maxPosition = Vector3Int.zero;
                // A per-side entry overrides the default size bounds and supplies the z range;
                // without one, z stays 0.
                if (GetRoomRandomData(roomSide.side, out var randomData))
                {
                    minSize = randomData.minSize;
                    maxSize = randomData.maxSize;
                    minPosition = randomData.minPosition;
                    maxPosition = randomData.maxPosition;
                }

                int availableSize = width;
                // minSize.x and maxSize.x must be non-zero because the strip width is divided by
                // them.
                int minWidthCountRoom = Mathf.FloorToInt(width / minSize.x);
                int maxWidthCountRoom = Mathf.FloorToInt(width / maxSize.x);
                int numberRoomAround = UnityEngine.Random.Range(maxWidthCountRoom, minWidthCountRoom + 1);

                var position = new Vector3Int(roomSide.startPos.x, roomSide.startPos.y, 0);

                int numberWhile = 0;
                // Rooms are cut off the strip until its width is used up, with at most 10 rooms
                // per strip, so small rolls can leave part of a strip uncovered. For width 16 and
                // sizes from (4,3) to (6,5): widths 6 and 5 leave 5, a roll of 6 is clamped to 5
                // with length 5, and the loop ends.
                while (availableSize > 0)
                {
                    numberWhile++;
                    if (numberWhile > 10)
                    {
                        break;
                    }
                    var widthEachRoom = UnityEngine.Random.Range(minSize.x, maxSize.x + 1);
                    var lenghtEachRoom = UnityEngine.Random.Range(minSize.y, maxSize.y + 1);
                    // The last room is clamped to the remaining width and, like any room that ends
                    // the strip, gets the maximum length.
                    if (widthEachRoom > availableSize)
                    {
                        widthEachRoom = availableSize;
                        lenghtEachRoom = maxSize.y;
                    }

                    availableSize -= widthEachRoom;
                    if (availableSize <= 0)
                    {
                        lenghtEachRoom = maxSize.y;
                    }

                    // Up sets x to the room length plus one and advances y after recording; Down
                    // and Left advance along the strip before recording; Down and Right set the
                    // cross-strip coordinate to startPos plus maxSize.y minus the room length;
                    // Left sets y to the room length.
                    switch (roomSide.side)
                    {
                        case Side.Up:
                            position = new Vector3Int(lenghtEachRoom + 1, position.y, 0);
                            break;
                        case Side.Down:
                            position = position + new Vector3Int(0, widthEachRoom, 0);
                            position.x = roomSide.startPos.x + maxSize.y - lenghtEachRoom;
                            break;
                        case Side.Right:
                            position.y = roomSide.startPos.y + maxSize.y - lenghtEachRoom;
                            break;
                        case Side.Left:
                            position = position + new Vector3Int(widthEachRoom, 0, 0);
                            position.y = lenghtEachRoom;
                            break;
                    }

                    // Random.Range with ints excludes maxPosition.z, so a z range of 0 to 2 gives
                    // 0 or 1.
                    position.z = UnityEngine.Random.Range(minPosition.z, maxPosition.z);

                    roomSide.dataEachRoom.Add(new DataEachRoom
                    {
                        position = position,
                        size = new Vector2Int(widthEachRoom, lenghtEachRoom)
                    });

                    //generate position
                    switch (roomSide.side)
                    {
                        case Side.Up:
                            break;
                        case Side.Down:
                            break;
                        case Side.Left:
                            break;
                        case Side.Right:
                            // Right advances along x only after recording, so its stored position
                            // is the near corner.
                            position = position + new Vector3Int(widthEachRoom, 0, 0);
                            break;
                    }

                    switch (roomSide.side)
                    {
                        case Side.Right:
                            break;
                        case Side.Up:
                            // Up likewise advances along y only after the room is recorded.
                            position = position + new Vector3Int(0, widthEachRoom, 0);
                            break;
                        case Side.Down:
                            break;
                        case Side.Left:
                            break;
                    }
                }

                // Writes the strip back so the list holds the updated entry even if
                // RoomSideAroundData is a value type.
                roomSideAroundData[i] = roomSide;

                // Building rooms needs the main room's finalize data for its init data and
                // theme-graph cache; otherwise the rooms are only recorded and later marked dirty.
                if (roomSide.dataEachRoom.Count > 0 && _finalizeData is MainRoomFinalizeData mainRoomFinalizeData)
                {
                    foreach (var dataEachRoom in roomSide.dataEachRoom)
                    {
                        // Rooms whose graph run yields no finalize data are left out of
                        // RoomSideData, but their cells are still marked dirty.
                        var finalizeData = GenerateRoomData(dataEachRoom, ref mainRoomFinalizeData);
                        if (finalizeData != null)
                        {
                            mainRoomFinalizeData.RoomSideData.Add(
                                new RoomSideData
                                {
                                    side = roomSide.side,
                                    finalizeData = finalizeData,
                                    startPos = dataEachRoom.position
                                }
                            );
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first entry for side; with no match, randomData is default and the caller
        /// keeps the default sizes.
        /// </summary>
        private bool GetRoomRandomData(Side side, out RoomSideRandomData randomData)
        {
            randomData = default;
            var index = roomSideRandomData.FindIndex(x => x.side == side);
            if (index != -1)
            {
                randomData = roomSideRandomData[index];
                return true;
            }

            return false;
        }

        /// <summary>
        /// Marks every map cell under a recorded room as dirty, skipping cells for which
        /// GetCellData returns false. A Down room recorded at (10,20) with size (5,3) has footprint
        /// (3,5), shifted back to start at (7,15).
        /// </summary>
        private void SetDataCellDirty()
        {
            if (roomSideAroundData == null || roomSideAroundData.Count == 0)
                return;

            for (int i = 0; i < roomSideAroundData.Count; i++)
            {
                var roomSide = roomSideAroundData[i];
                for (int j = 0; j < roomSide.dataEachRoom.Count; j++)
                {
                    var roomData = roomSide.dataEachRoom[j];
                    var sizeRoom = GetSizeRoomBySide(roomSide.side, roomData.size, out var direction);
                    Vector2Int startPos = new Vector2Int(roomData.position.x, roomData.position.y);
                    // Down and Left rooms are stored by their far corner, so their footprint is
                    // shifted back by the room size.
                    if (direction < 0)
                    {
                        startPos = startPos - sizeRoom;
                    }

                    for (int k = 0; k < sizeRoom.x; k++)
                    {
                        for (int h = 0; h < sizeRoom.y; h++)
                        {
                            var rootPropPos = startPos + new Vector2Int(k, h);
                            if (_finalizeData.GetCellData(rootPropPos.x, rootPropPos.y, out var cell))
                            {
                                _finalizeData.SetCellDataDirty(rootPropPos.x, rootPropPos.y);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rooms are stored as (width along strip, length across strip); Up and Down strips run
        /// along y, so their size is swapped into map x/y order. Down and Left return direction -1,
        /// which makes SetDataCellDirty shift the footprint back.
        /// </summary>
        private Vector2Int GetSizeRoomBySide(Side side, Vector2Int size, out int direction)
        {
            var result = size;
            direction = 1;
            switch (side)
            {
                case Side.Up:
                    result = new Vector2Int(size.y, size.x);
                    break;
                case Side.Down:
                    result = new Vector2Int(size.y, size.x);
                    direction = -1;
                    break;
                case Side.Right:
                    break;
                case Side.Left:
                    direction = -1;
                    break;
            }

            return result;
        }

        /// <summary>
        /// Runs roomSideGeneratorGraph for one side room and returns the FinalizeData of its
        /// FinalizeDataNode, or null when the layout node or FinalizeDataNode is absent. The same
        /// graph nodes are reused for every room, so the layout node is re-initialised before each
        /// build.
        /// </summary>
        private FinalizeData GenerateRoomData(DataEachRoom dataEachRoom, ref MainRoomFinalizeData mainRoomFinalizeData)
        {
            var nodes = roomSideGeneratorGraph.nodes;
            var initNode = nodes.Find(node => node is GenerateRoomLayout);
            if (initNode == null)
                return null;

            var initData = mainRoomFinalizeData.InitializeData;

            var sideRoomThemeData = RollSideRoomThemeData(initData.sideRoomThemeData);

            // load theme graph
            DungeonThemeGraph sideThemeGraph = null;
            var assetRef = sideRoomThemeData.themeGraphRef;
            // With no asset reference the room is built with a null theme graph.
            if (assetRef != null)
            {
                // A cached handle is reused and waited on if still loading; otherwise the load is
                // started, cached under the same reference and waited on at once, so generation
                // blocks until the graph is loaded.
                if (mainRoomFinalizeData.ManagedSideThemeGraphRef.ContainsKey(assetRef))
                {
                    var reference = mainRoomFinalizeData.ManagedSideThemeGraphRef[assetRef];
                    if (!reference.IsDone)
                    {
                        reference.WaitForCompletion();
                    }

                    sideThemeGraph = reference.Result;
                }
                else
                {
                    AsyncOperationHandle<DungeonThemeGraph> handle = assetRef.LoadAssetAsync();
                    mainRoomFinalizeData.ManagedSideThemeGraphRef.Add(assetRef, handle);
                    handle.WaitForCompletion();
                    sideThemeGraph = handle.Result;
                }
            }

            // Side rooms are built at level 0 with a one-cell margin, the room's own width and
            // length, the main map's tile size and the rolled theme's wall data, with no side
            // rooms or spawn data of their own.
            var expandData = new InitializeData
            {
                isMainRoom = false,
                currentLevel = 0,
                additionSize = 1,
                widthRoom = dataEachRoom.size.x,
                lenghtRoom = dataEachRoom.size.y,
                tileSize = _finalizeData.TileSize,
                sideRoomThemeData = null,
                currentThemeData = new List<ThemeVariantDataSO>(),
                spawnPropData = null,
                environmentEffectConfig = new List<EnvironmentEffectConfig>(),
                themeGraph = sideThemeGraph,
                wallData = sideRoomThemeData.wallData,
                wallDepthData = sideRoomThemeData.wallDepthData,
            };

            (initNode as GenerateRoomLayout).InitializeSideRoomData(expandData);
            (initNode as GenerateRoomLayout).BuildData(delegate { });

            // The result is read as soon as BuildData returns; an empty callback was passed to it.
            var finalizeDataNode = nodes.Find(node => node is FinalizeDataNode);
            if (finalizeDataNode != null)
            {
                return (finalizeDataNode as FinalizeDataNode).FinalizeData;
            }

            return null;
        }

        /// <summary>
        /// Picks one side-room theme setup for the current level, weighted by each setup's chance.
        /// A setup is eligible only when the main room's width and length both lie inside its
        /// min/max size, inclusive: a 12 by 8 room fits (10,6)-(14,10) but not (10,9)-(14,12). With
        /// no setups for the level, default is returned.
        /// </summary>
        private SideRoomThemeDataSetup RollSideRoomThemeData(SideRoomThemeData sideRoomThemeData)
        {
            var urandom = URandom.CreateSeeded();
            var currentLevel = _finalizeData.CurrentLevel;
            List<SideRoomThemeDataByLevel> sideRoomThemeDataByLevel = sideRoomThemeData.GetAllThemeByLevel(currentLevel);

            if (sideRoomThemeDataByLevel.Count > 0)
            {
                var sizeRoom = new Vector2Int(_finalizeData.WidthRoom, _finalizeData.LenghtRoom);
                var chanceTable = new ChancefTable<SideRoomThemeDataSetup>();
                foreach (var sideRoomThemeDataByLevelElem in sideRoomThemeDataByLevel)
                {
                    foreach (var sideRoomThemeSetup in sideRoomThemeDataByLevelElem.themeData)
                    {
                        if (sideRoomThemeSetup.minSize.x <= sizeRoom.x && sizeRoom.x <= sideRoomThemeSetup.maxSize.x
                                                                       && sideRoomThemeSetup.minSize.y <= sizeRoom.y && sizeRoom.y <= sideRoomThemeSetup.maxSize.y)
                        {
                            chanceTable.AddRange(sideRoomThemeSetup.chance, sideRoomThemeSetup);
                        }
                    }
                }

                var result = chanceTable.RollWithinMaxRange(urandom);
                return result;
            }

            return default;
        }

        public override object GetValue(NodePort port)
        {
            return null;
        }
    }
    
}
