/*
 * Records what a generated room holds in each grid cell and answers whether a prop, wall piece or
 * decor fits at a given spot. A FinalizeData is built from an InitializeData and allocates a
 * CellData grid covering the room plus a border of additionSize cells on every side. Each CellData
 * maps a height to a CellDataByHeight, which holds lists of PropData. Callers read a cell with
 * GetCellInRoomData or GetCellData, add PropData to its lists, and write it back with
 * SetCellInRoomData or SetCellData. MainRoomFinalizeData adds trap positions, floor obstacles,
 * side data and theme graph lists for main rooms.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using NORDEVEX.DungeonGenerator.GeneratorNode;

namespace NORDEVEX.DungeonGenerator
{
    /// <summary>
    /// Props recorded at one height of one cell. Props placed in this cell are kept apart from
    /// props spilling in from a neighbouring cell, and decor has its own pair of lists. A
    /// default-constructed value has null lists, so use the (x, y) constructor; the Add methods log
    /// an error rather than throw when a list is null.
    /// </summary>
    [System.Serializable]
    public struct CellDataByHeight
    {
        private Vector2Int _position;
        public List<PropData> propData;
        public List<PropData> propDataAtOtherCell;
        public List<PropData> decorData;
        public List<PropData> decorDataAtOtherCell;

        public Vector2Int Position => _position;

        public CellDataByHeight(int x, int y)
        {
            _position = new Vector2Int(x, y);
            propData = new List<PropData>();
            propDataAtOtherCell = new List<PropData>();
            decorData = new List<PropData>();
            decorDataAtOtherCell = new List<PropData>();
        }

        /// <summary>
        /// Copies of this struct share the same list objects, so adding through a copy still
        /// changes the list that the grid sees.
        /// </summary>
        public void AddPropDataAtCurrentCell(PropData data)
        {
            if (propData != null)
            {
                propData.Add(data);
            }
            else
            {
                Debug.LogError($"cell({_position}): propData null");
            }
        }

        public void AddPropDataFromOtherCell(PropData data)
        {
            if (propDataAtOtherCell != null)
            {
                propDataAtOtherCell.Add(data);
            }
            else
            {
                Debug.LogError($"cell({_position}): propDataAtOtherCell null");
            }
        }

        public void AddDecorDataAtCurrentCell(PropData data)
        {
            if (decorData != null)
            {
                decorData.Add(data);
            }
            else
            {
                Debug.LogError($"cell({_position}): decorData null");
            }
        }

        public void AddDecorDataFromOtherCell(PropData data)
        {
            if (decorDataAtOtherCell != null)
            {
                decorDataAtOtherCell.Add(data);
            }
            else
            {
                Debug.LogError($"cell({_position}): decorDataAtOtherCell null");
            }
        }
    }

    /// <summary>
    /// One grid cell: its map coordinates, a height-to-props dictionary and a dirty flag. Array
    /// elements start as default values with a null dictionary, which the getters treat as an empty
    /// cell.
    /// </summary>
    [System.Serializable]
    public struct CellData
    {
        private int _x;
        private int _y;
        public Dictionary<int, CellDataByHeight> PropDataByHeight;
        public int X => _x;
        public int Y => _y;
        /// <summary>
        /// The setters in FinalizeData turn this on when the cell has at least one height entry,
        /// and they never turn it off.
        /// </summary>
        public bool IsDirty { get; set; }

        public CellData(int x, int y)
        {
            PropDataByHeight = new Dictionary<int, CellDataByHeight>();
            IsDirty = false;
            _x = x;
            _y = y;
        }

        /// <summary>
        /// Checks the heights in list order and returns true at the first one whose propData or
        /// propDataAtOtherCell contains propID. Heights missing from the dictionary are skipped,
        /// the decor lists are not searched, and an empty list gives false.
        /// </summary>
        public bool HavePropID(PropID propID, List<int> heights)
        {
            foreach (var height in heights)
            {
                if (PropDataByHeight != null && PropDataByHeight.ContainsKey(height))
                {
                    bool result01 = PropDataByHeight[height].propData.FindAll(data => data.propID == propID).Count > 0;
                    bool result02 = PropDataByHeight[height].propDataAtOtherCell.FindAll(data => data.propID == propID).Count > 0;
                    if (result01 || result02)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// True if the propID is found at any height of the cell.
        /// </summary>
        public bool HavePropID(PropID propID)
        {
            return PropDataByHeight != null && HavePropID(propID, new List<int>(PropDataByHeight.Keys));
        }

        public bool HavePropID(PropID propID, int height)
        {
            if (PropDataByHeight != null && PropDataByHeight.ContainsKey(height))
            {
                bool result01 = PropDataByHeight[height].propData.FindAll(data => data.propID == propID).Count > 0;
                bool result02 = PropDataByHeight[height].propDataAtOtherCell.FindAll(data => data.propID == propID).Count > 0;
                if (result01 || result02)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Like the single-height check, but a match also needs wallData.wallSide to equal side, so
        /// the same wall prop on another side of the cell does not count.
        /// </summary>
        public bool HavePropID(PropID propID, Side side, int height)
        {
            if (PropDataByHeight != null && PropDataByHeight.ContainsKey(height))
            {
                bool result01 = PropDataByHeight[height].propData.FindAll(data => data.propID == propID && data.wallData.wallSide == side).Count > 0;
                bool result02 = PropDataByHeight[height].propDataAtOtherCell.FindAll(data => data.propID == propID && data.wallData.wallSide == side).Count > 0;
                if (result01 || result02)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Operator precedence makes each test canNotAddDecor || (propID == Decor &amp;&amp;
        /// decorData.canNotAddOtherDecor). Any prop can forbid decor outright, while a decor entry
        /// forbids further decor only through its own flag. The decor lists themselves are not
        /// searched.
        /// </summary>
        public bool CanNotAddDecorProp(int height)
        {
            if (PropDataByHeight != null && PropDataByHeight.ContainsKey(height))
            {
                bool result01 = PropDataByHeight[height].propData.FindAll(data => data.canNotAddDecor ||
                                                                                  data.propID == PropID.Decor && data.decorData.canNotAddOtherDecor).Count > 0;
                bool result02 = PropDataByHeight[height].propDataAtOtherCell.FindAll(data => data.canNotAddDecor ||
                                                                                             data.propID == PropID.Decor && data.decorData.canNotAddOtherDecor).Count > 0;
                if (result01 || result02)
                {
                    return true;
                }
            }

            return false;
        }
    }

    /// <summary>
    /// Setup values for one room, which the FinalizeData constructor copies. Because this is a
    /// struct, its copies share the lists and objects it refers to.
    /// </summary>
    [System.Serializable]
    public struct InitializeData
    {
        public bool isMainRoom;
        public int currentLevel;
        public int widthRoom;
        public int lenghtRoom;
        /// <summary>
        /// Width of the border added on each side of the room when the grid is sized; see WidthMap
        /// and LenghtMap.
        /// </summary>
        public int additionSize;
        public int tileSize;
        public List<ThemeVariantDataSO> currentThemeData;
        public SpawnPropData spawnPropData;
        public List<EnvironmentEffectConfig> environmentEffectConfig;
        public SideRoomThemeData sideRoomThemeData;
        public DungeonThemeGraph themeGraph;
        public List<WallData> wallData;
        public List<WallData> wallDepthData;

        /// <summary>
        /// Empties the shared lists in place, so every copy that holds them sees them empty. It
        /// nulls spawnPropData and sideRoomThemeData only in the value it is called on, and leaves
        /// wallData, wallDepthData and themeGraph as they are.
        /// </summary>
        public void ClearData()
        {
            currentThemeData?.Clear();
            spawnPropData = null;
            environmentEffectConfig?.Clear();
            sideRoomThemeData = null;
        }
    }

    [System.Serializable]
    public struct SideRoomInitializeData
    {
        public bool isMainRoom;
        public int currentLevel;
        public int widthRoom;
        public int lenghtRoom;
        public int additionSize;
        public int tileSize;
        public DungeonThemeGraph dungeonThemeGraph;

        /// <summary>
        /// Only the theme graph reference is released; the numeric fields keep their values.
        /// </summary>
        public void ClearData()
        {
            dungeonThemeGraph = null;
        }
    }

    /// <summary>
    /// Cell grid for one room, addressed in two coordinate systems. Map coordinates run from 0 to
    /// WidthMap - 1 and LenghtMap - 1. Room coordinates are the same grid shifted by AdditionSize,
    /// so room cell (0, 0) is map cell (AdditionSize, AdditionSize).
    /// </summary>
    [System.Serializable]
    public class FinalizeData
    {
        protected int _currentLevel;
        protected int _widthRoom;
        protected int _lenghtRoom;
        protected int _additionSize;
        protected int _tileSize;
        protected InitializeData _initializeData;
        protected CellData[,] _cellData;
        public List<WallData> wallData;
        public List<WallData> wallDeepData;
        public int CurrentLevel => _currentLevel;
        public int WidthRoom => _widthRoom;
        public int LenghtRoom => _lenghtRoom;
        public int AdditionSize => _additionSize;
        public int TileSize => _tileSize;
        /// <summary>
        /// Example: widthRoom 10 and additionSize 2 give 10 + 2 * 2 = 14 columns.
        /// </summary>
        public int WidthMap => _widthRoom + _additionSize * 2;
        public int LenghtMap => _lenghtRoom + _additionSize * 2;
        public InitializeData InitializeData => _initializeData;
        public CellData[,] CellData => _cellData;
        public string RoomNote { get; set; }
        public bool IsMainRoom => _initializeData.isMainRoom;

        public FinalizeData(InitializeData initializeData)
        {
            _initializeData = initializeData;
            _currentLevel = initializeData.currentLevel;
            _widthRoom = initializeData.widthRoom;
            _lenghtRoom = initializeData.lenghtRoom;
            _additionSize = initializeData.additionSize;
            _tileSize = initializeData.tileSize;
            // Elements start as default CellData with a null dictionary and X and Y of zero.
            _cellData = new CellData[_widthRoom + _additionSize * 2, _lenghtRoom + _additionSize * 2];
        }

        /// <summary>
        /// Takes room coordinates and reports whether they fall inside the room proper, border
        /// excluded. Example: with widthRoom 10 and additionSize 2, x = 9 gives newX 11, below 12,
        /// and is accepted; x = 10 gives 12 and returns false. On false, or when the stored cell
        /// was never set, cellData is a fresh empty cell at the map coordinates. The result is a
        /// struct copy, so changes must be written back with SetCellInRoomData.
        /// </summary>
        public bool GetCellInRoomData(int x, int y, out CellData cellData)
        {
            int newX = x + _additionSize;
            int newY = y + _additionSize;
            cellData = new CellData(newX, newY);

            if (newX >= _widthRoom + _additionSize || newX < _additionSize ||
                newY >= _lenghtRoom + _additionSize || newY < _additionSize)
            {
                return false;
            }

            if (_cellData[newX,newY].PropDataByHeight != null)
            {
                cellData = _cellData[newX,newY];
            }

            return true;
        }

        /// <summary>
        /// Same as GetCellInRoomData but in map coordinates, so border cells are accepted too.
        /// </summary>
        public bool GetCellData(int x, int y, out CellData cellData)
        {
            cellData = new CellData(x, y);

            if (x >= _widthRoom + _additionSize * 2 || x < 0 ||
                y >= _lenghtRoom + _additionSize * 2 || y < 0)
            {
                return false;
            }

            if (_cellData[x,y].PropDataByHeight != null)
            {
                cellData = _cellData[x,y];
            }

            return true;
        }

        /// <summary>
        /// Up and Down swap the x and y of the footprint, while Left, Right and any other side
        /// leave it unchanged. Example: (2, 1, 3) for Up becomes (1, 2, 3).
        /// </summary>
        public Vector3Int GetSizeBySide(Vector3Int originSize, Side side)
        {
            var newSize = originSize;

            switch (side)
            {
                case Side.Up:
                    newSize.x = originSize.y;
                    newSize.y = originSize.x;
                    break;
                case Side.Down:
                    newSize.x = originSize.y;
                    newSize.y = originSize.x;
                    break;
                case Side.Left:
                    break;
                case Side.Right:
                    break;
            }

            return newSize;
        }

        /// <summary>
        /// Writes outside the room are dropped silently. The stored value replaces the previous
        /// cell entirely.
        /// </summary>
        public void SetCellInRoomData(int x, int y, CellData cellData)
        {
            int newX = x + _additionSize;
            int newY = y + _additionSize;
            
            if (newX >= _widthRoom + _additionSize || newX < _additionSize ||
                newY >= _lenghtRoom + _additionSize || newY < _additionSize)
            {
                return;
            }

            // A cell that is already dirty stays dirty; a clean one becomes dirty only if it has
            // at least one height entry.
            if (cellData.IsDirty == false)
            {
                cellData.IsDirty = cellData.PropDataByHeight != null && cellData.PropDataByHeight.Count > 0;
            }

            _cellData[newX, newY] = cellData;
        }

        /// <summary>
        /// Map-coordinate version of SetCellInRoomData, with the same dirty rule.
        /// </summary>
        public void SetCellData(int x, int y, CellData cellData)
        {
            if (x >= _widthRoom + _additionSize * 2 || x < 0 ||
                y >= _lenghtRoom + _additionSize * 2 || y < 0)
            {
                return;
            }

            if (cellData.IsDirty == false)
            {
                cellData.IsDirty = cellData.PropDataByHeight != null && cellData.PropDataByHeight.Count > 0;
            }

            _cellData[x, y] = cellData;
        }

        /// <summary>
        /// Marks a map cell dirty without touching its props; coordinates outside the map are
        /// ignored.
        /// </summary>
        public void SetCellDataDirty(int x, int y)
        {
            if (x >= _widthRoom + _additionSize * 2 || x < 0 ||
                y >= _lenghtRoom + _additionSize * 2 || y < 0)
            {
                return;
            }

            CellData cellData = new CellData();
            if (_cellData[x, y].PropDataByHeight != null)
            {
                cellData = _cellData[x, y];
            }

            if (cellData.IsDirty == false)
            {
                cellData.IsDirty = true;
            }

            _cellData[x, y] = cellData;
        }

        /// <summary>
        /// Scans the width × lenght × height box starting at position, in room coordinates with z
        /// as height. It fails on the first cell outside the room or already holding propID at that
        /// height; the side must also match unless side is None. Example: width 2, lenght 1, height
        /// 1 at (3, 4, 0) checks (3, 4, 0) and (4, 4, 0). A zero size gives true without checking
        /// anything.
        /// </summary>
        public bool CheckConditionAddPropData(PropID propID, int width, int lenght, int height, Vector3Int position, Side side = Side.None)
        {
            for (int i = 0; i < width; i++)
            {
                for (int j = 0; j < lenght; j++)
                {
                    for (int k = 0; k < height; k++)
                    {
                        var pos = position + new Vector3Int(i, j, k);
                        if (GetCellInRoomData(pos.x, pos.y, out CellData cell))
                        {
                            if (side == Side.None)
                            {
                                if (cell.HavePropID(propID, pos.z))
                                {
                                    return false;
                                }
                            }
                            else
                            {
                                if (cell.HavePropID(propID, side, pos.z))
                                {
                                    return false;
                                }
                            }
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
            }

            return true;
        }
        
        /// <summary>
        /// Same box scan, but propID is matched on any side, whatever side is passed.
        /// </summary>
        public bool CheckConditionAddWallData(PropID propID, int width, int lenght, int height, Vector3Int position, Side side = Side.None)
        {
            for (int i = 0; i < width; i++)
            {
                for (int j = 0; j < lenght; j++)
                {
                    for (int k = 0; k < height; k++)
                    {
                        var pos = position + new Vector3Int(i, j, k);
                        if (GetCellInRoomData(pos.x, pos.y, out CellData cell))
                        {
                            if (cell.HavePropID(propID, pos.z))
                            {
                                return false;
                            }
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Works in map coordinates, and cells outside the map are skipped rather than failing the
        /// check. Only a cell that forbids decor (see CanNotAddDecorProp) blocks placement.
        /// </summary>
        public bool CheckConditionAddDecor(int width, int lenght, int height, Vector3Int position)
        {
            for (int i = 0; i < width; i++)
            {
                for (int j = 0; j < lenght; j++)
                {
                    for (int k = 0; k < height; k++)
                    {
                        var pos = position + new Vector3Int(i, j, k);
                        if (GetCellData(pos.x, pos.y, out CellData cell))
                        {
                            if (cell.CanNotAddDecorProp(pos.z))
                            {
                                return false;
                            }
                        }
                    }
                }
            }

            return true;
        }
    }

    /// <summary>
    /// Main-room data layered on the cell grid: theme graphs, environment effects, spawn data, side
    /// data, floor obstacles and trap positions, plus the trap counts passed to the constructor.
    /// </summary>
    public class MainRoomFinalizeData : FinalizeData
    {
        protected List<DungeonThemeGraph> _mainRoomFinalizeThemeGraph;
        private List<EnvironmentEffectConfig> _environmentEffects;
        private SpawnPropData _spawnPropData;
        protected List<RoomSideData> _roomSideData;
        protected List<Vector2Int> _cellFloorObstacle;
        protected List<TrapPositionData> _trapPositionData;
        /// <summary>
        /// Addressable references to side theme graphs, each paired with its load handle. The
        /// dictionary itself is exposed, so callers add and remove entries directly.
        /// </summary>
        private Dictionary<AssetReferenceT<DungeonThemeGraph>, AsyncOperationHandle<DungeonThemeGraph>> _managedSideThemeGraphRef;
        private List<NumberTrapData> _numberTrapData;
        private int _numberTrapType;
        
        public List<DungeonThemeGraph> MainRoomFinalizeThemeGraph
        {
            get => _mainRoomFinalizeThemeGraph;
            set => _mainRoomFinalizeThemeGraph = value;
        }

        public List<EnvironmentEffectConfig> EnvironmentEffectConfigs
        {
            get => _environmentEffects;
            set => _environmentEffects = value;
        }

        public SpawnPropData SpawnPropData
        {
            get => _spawnPropData;
            set => _spawnPropData = value;
        }

        public List<RoomSideData> RoomSideData => _roomSideData;
        public List<Vector2Int> CellFloorObstacle => _cellFloorObstacle;
        public Dictionary<AssetReferenceT<DungeonThemeGraph>, AsyncOperationHandle<DungeonThemeGraph>> ManagedSideThemeGraphRef => _managedSideThemeGraphRef;
        public List<NumberTrapData> NumberTrapData => _numberTrapData;
        public int NumberTrapType => _numberTrapType;

        /// <summary>
        /// Sets the same fields as the base constructor, including a new cell grid, then stores the
        /// trap inputs and creates the lists empty. EnvironmentEffectConfigs and SpawnPropData are
        /// not set here and stay null until assigned.
        /// </summary>
        public MainRoomFinalizeData(InitializeData initializeData, List<NumberTrapData>numberTrapData, int numberTrapType) : base(initializeData)
        {
            _initializeData = initializeData;
            _currentLevel = initializeData.currentLevel;
            _widthRoom = initializeData.widthRoom;
            _lenghtRoom = initializeData.lenghtRoom;
            _additionSize = initializeData.additionSize;
            _tileSize = initializeData.tileSize;
            _numberTrapData = numberTrapData;
            _numberTrapType = numberTrapType;
            _cellData = new CellData[_widthRoom + _additionSize * 2, _lenghtRoom + _additionSize * 2];
            _roomSideData = new List<RoomSideData>();
            _cellFloorObstacle = new List<Vector2Int>();
            _trapPositionData = new List<TrapPositionData>();
            _mainRoomFinalizeThemeGraph = new List<DungeonThemeGraph>();
            _managedSideThemeGraphRef = new Dictionary<AssetReferenceT<DungeonThemeGraph>, AsyncOperationHandle<DungeonThemeGraph>>();
        }

        /// <summary>
        /// Positions of the entries whose prop counts as a trap (IsTrap) and whose trapType is
        /// GargoyleTrap, in insertion order.
        /// </summary>
        public List<Vector2Int> AllGargoyleTrapPositionData()
        {
            List<Vector2Int> positionList = new List<Vector2Int>();
            foreach (var trapData in _trapPositionData.FindAll(x =>
                     {
                         if (x.propData.IsTrap && x.propData.trapType == TrapType.GargoyleTrap)
                         {
                             return true;
                         }

                         return false;
                     }))
            {
                positionList.Add(trapData.position);
            }

            return positionList;
        }

        /// <summary>
        /// Same filter as AllGargoyleTrapPositionData, but returns the whole entries.
        /// </summary>
        public List<TrapPositionData> AllGargoyleTrap()
        {
            return _trapPositionData.FindAll(x =>
            {
                if (x.propData.IsTrap && x.propData.trapType == TrapType.GargoyleTrap)
                {
                    return true;
                }

                return false;
            });
        }

        /// <summary>
        /// Keeps the list free of duplicates; Contains is a linear scan.
        /// </summary>
        public void SetCellObstacle(Vector2Int position)
        {
            if (_cellFloorObstacle.Contains(position) == false)
            {
                _cellFloorObstacle.Add(position);
            }
        }

        /// <summary>
        /// Allows at most one entry per position. If the position is already recorded the call does
        /// nothing, so the first trap recorded there wins.
        /// </summary>
        public void SetTrapPositionData(Vector2Int position, PropData trapData, bool isPositionPlaceObject)
        {
            if (_trapPositionData.FindIndex(x => x.position == position) == -1)
            {
                _trapPositionData.Add(new TrapPositionData()
                {
                    position = position,
                    propData = trapData,
                    isPositionPlaceTrapObject = isPositionPlaceObject
                });
            }
        }

        /// <summary>
        /// Fails if any cell in the propWidth × propLenght footprint holds a gargoyle trap. Each
        /// cell is shifted by AdditionSize before the comparison, so position is given in room
        /// coordinates and is matched against stored map positions. Example: additionSize 2,
        /// position (0, 0) and size 1 × 1 check stored position (2, 2).
        /// </summary>
        public bool CheckConditionAddWallCorruptTrap(int propWidth, int propLenght, Vector2Int position)
        {
            for (int i = 0; i < propWidth; i++)
            {
                for (int j = 0; j < propLenght; j++)
                {
                    var newPosition = position + new Vector2Int(i, j) + new Vector2Int(_additionSize, _additionSize);
                    if (_trapPositionData.FindIndex(x => x.position == newPosition && x.propData.IsTrap &&
                                                         x.propData.trapType == TrapType.GargoyleTrap) != -1)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Same gargoyle-trap test, but position is compared as given, with no border shift.
        /// </summary>
        public bool CheckConditionAddDecorCorruptTrap(int width, int lenght, Vector2Int position)
        {
            for (int i = 0; i < width; i++)
            {
                for (int j = 0; j < lenght; j++)
                {
                    var newPosition = position + new Vector2Int(i, j);
                    if (_trapPositionData.FindIndex(x => x.position == newPosition && x.propData.IsTrap &&
                                                         x.propData.trapType == TrapType.GargoyleTrap) != -1)
                    {
                        return false;
                    }
                }
            }

            return true;
        }
    }
}
