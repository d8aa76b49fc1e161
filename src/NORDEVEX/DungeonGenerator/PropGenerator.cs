/*
 * Declares the serializable structs and enums that the dungeon generator's nodes, theme graphs and
 * saved assets use to describe props, themes, walls, traps and obstacles; none of them has any
 * behaviour. The wall placement node reads a WallData's side and heights, matches theme containers
 * by PropID and Side, and receives rule-chosen placements as PropTransformData. Unity saves enum
 * fields as their integer values, so renumbering or inserting members changes what existing assets
 * load as.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX.DungeonGenerator
{
    [Serializable]
    public struct AdditionPrefab
    {
        public GameObject prefab;
        public Vector3 offsetPosition;
        public Vector3 offsetRotation;
        public bool instantiateEntity;
    }
    
    [Serializable]
    public struct ColorThemeData
    {
        public ThemeRuleType rule;
        public Vector2 uvShift;
        public string note;
    }

    [Serializable]
    public struct DecorData
    {
        public DecorType decorType;
        public bool canNotAddOtherDecor;
    }

    [Serializable]
    public struct DecorSideData
    {
        public Side side;
        public Side rotateSide;
        public Vector3 offsetRotation;
        public Vector3 offsetPosition;
        public List<int> height;
    }

    [Serializable]
    public enum DecorType : int
    {
        /// <summary>
        /// Light and Plant get 1 and 2 implicitly, so a member inserted before them would shift
        /// their saved values.
        /// </summary>
        Default = 0,
        Light,
        Plant
    }

    [Serializable]
    public struct EnvironmentEffectConfig
    {
        public GameObject prefab;
        public float particleRate;
        public float padding;
    }

    [Serializable]
    public struct EnvironmentEffectData
    {
        public ThemeRuleType rule;
        public List<EnvironmentEffectConfig> environmentEffectConfig;
        public string note;
    }

    [Serializable]
    public enum FloorType : int
    {
        Default = 0,
        Obstacle,
        Trap,
        Elevator,
        /// <summary>
        /// This is an alias of Elevator with the same value 3, so the two compare equal and cannot
        /// both be case labels in one switch.
        /// </summary>
        ElevatorFloor = Elevator
    }

    [Serializable]
    public enum HalfRoom : int
    {
        None = 0,
        MinLenght,
        MaxLenght,
        MinWidth,
        MaxWidth,
        HalfWidth,
        HalfLenght,
    }

    [Serializable]
    public struct HalfRoomData
    {
        public HalfRoom x;
        public int additionX;
        public HalfRoom y;
        public int additionY;
    }

    [Serializable]
    public struct InitializeWallData
    {
        public int width; // unit
        public int lenght; // unit
        public int tileSize; // realWorldSize
        public int startWidth; //unit
        public int startLenght; //unit
        /// <summary>
        /// Copying this struct copies only the reference to the list, so the copies share and edit
        /// the same entries.
        /// </summary>
        public List<PropTransformData> propTransformData;
    }

    [Serializable]
    public struct ObstacleData
    {
        public ObstacleType obstacleType;
        public Vector3 size;
        public float radius;
        public bool avoidSpawnEnemy;
        public bool enemyAvoid;
        public bool instantiateEntity;
    }

    [Serializable]
    public struct ObstacleSetupData
    {
        public Vector3 offsetPosition;
        public ObstacleType obstacleType;
        public Vector3 size; // visual size
        public float radius; // visual size
        public Color color; // color of Obstacle
        public Vector3 targetPosition; // position of Obstacle
        /// <summary>
        /// Used for position checks, separate from the visual size.
        /// </summary>
        public Vector3 targetSize; // this size is use to check can position of Obstacle
        public float targetRadius; // this radius is use to check can position of Obstacle
    }

    [Serializable]
    public enum ObstacleType : int
    {
        None = 0,
        Box = 1,
        Circle = 2,
        /// <summary>
        /// Square and Radius are aliases of Box (1) and Circle (2), not separate shapes.
        /// </summary>
        Square = Box,
        Radius = Circle
    }

    [Serializable]
    public struct OffsetTransform
    {
        public Vector3 offsetPosition;
        public Side side;
        public Vector3 offsetRotation;
    }

    [Serializable]
    public enum PropID : int
    {
        None = 0,
        /// <summary>
        /// GenerateWall checks cells for this ID at each height and passes it to
        /// CheckConditionAddWallData, so a wall prop already at a height blocks further random wall
        /// props there.
        /// </summary>
        Wall = 1,
        Floor = 2,
        Decor = 3,
        WallDeep = 4,
        FloorFillCellNull = 5,
        Elevator = 6
    }

    [Serializable]
    public struct PropPrefab
    {
        public GameObject prefab;
        public float chance;
        public bool haveLight;
    }

    [Serializable]
    public struct PropTransformData
    {
        /// <summary>
        /// GetSizeBySide uses this side to swap the prop's footprint before it is written, so a
        /// prop 2 wide facing Up is tested and placed with its rotated footprint when the side is
        /// Left.
        /// </summary>
        public Side side;
        /// <summary>
        /// x and y are the start cell in the room and z is the height; the placed prop covers the
        /// box of cells from here up to its rotated size.
        /// </summary>
        public Vector3Int position;
        public Vector3 rotation;
        public Vector3 offsetPosition;
    }

    [Serializable]
    public struct RandomRotate
    {
        public Vector2 x;
        public Vector2 y;
        public Vector2 z;
    }
    
    [Serializable]
    public struct RandomSpawnPropData
    {
        public ThemeRuleType rule;
        /// <summary>
        /// This is an Addressables reference, so the asset has to be loaded through it before use.
        /// </summary>
        public  UnityEngine.AddressableAssets.AssetReferenceT<SpawnPropData> spawnPropDataRef;
        public string note;

    }
    [Serializable]
    public struct RoomSideData
    {
        public Side side;
        public Vector3Int startPos;
        /// <summary>
        /// FinalizeData is used with the as operator elsewhere, so it is a reference type and
        /// copies of this struct point to the same room data.
        /// </summary>
        public FinalizeData finalizeData;
    }

    [Serializable]

    public struct RuleChance
    {
        public ThemeRuleType ruleType;
        public float chance;
    }

    [Serializable]
    public enum Side : int
    {
        /// <summary>
        /// GenerateWall's side switch has no case for None, so a wall left at None scans every cell
        /// of the room instead of one edge line.
        /// </summary>
        None = 0,
        /// <summary>
        /// In GenerateWall, Left keeps y = 0, Right keeps y = LenghtRoom - 1, Up keeps x = 0 and
        /// Down keeps x = WidthRoom - 1; for a room 5 wide, Down uses x = 4 only.
        /// </summary>
        Left = 1,
        Right,
        Up,
        Down
    }
    
    [Serializable]
    public struct SideRoomThemeDataByLevel
    {
        public int minLevel;
        /// <summary>
        /// Listed for levels at or above minLevel.
        /// </summary>
        public List<SideRoomThemeDataSetup> themeData; 
    }

    [Serializable]
    public struct SideRoomThemeDataSetup
    {
        public  UnityEngine.AddressableAssets.AssetReferenceT<DungeonThemeGraph> themeGraphRef;
        public float chance;
        public Vector2Int minSize;
        public Vector2Int maxSize;
        public List<WallData> wallData;
        public List<WallData> wallDepthData;
    }
    [Serializable]
    public struct ThemeRuleData
    {
        public ThemeRuleType rule;
        public  UnityEngine.AddressableAssets.AssetReferenceT<ThemeVariantDataSO> themeDataRef;
        public string note;
    }

    [Serializable]
    public enum ThemeRuleType : int
    {
        None = 0,
        MatchAllRule = 1,
        TypeA = 2,
        TypeB = 3,
        TypeC = 4,
        TypeD = 5,
        TypeE = 6,
        TypeF = 7,
        Wood = 8,
        Brick = 9,
        Default = 10,
        MayWall = 11,
    }


    [Serializable]
    public enum ThemeVariantType : int
    {
        None = 0,
        Wall,
        WallDepth,
        Trap,
        Floor,
        FloorObstacle,
        Decor,
        MinSize,
        MaxSize
    }

    [Serializable]
    public struct TrapPositionData
    {
        public Vector2Int position;
        public PropData propData;
        /// <summary>
        /// FormerlySerializedAs keeps values saved under the old field name.
        /// </summary>
        [UnityEngine.Serialization.FormerlySerializedAs("isPlaceTrapObject")] public bool isPositionPlaceTrapObject;
    }

    [Serializable]
    public enum TrapType : int
    {
        None = 0,
        SpikeTrap,
        GargoyleTrap,
        FireTrap,
        FallingTrap,
        PoisonJarTrap,
        /// <summary>
        /// Spike is an alias of SpikeTrap, value 1.
        /// </summary>
        Spike = SpikeTrap
    }

    [Serializable]
    public struct WallData
    {
        /// <summary>
        /// GenerateWall keeps only theme containers whose wallSide equals this side, and stamps it
        /// onto each cloned prop it places.
        /// </summary>
        public Side side; // Side of this wall
        /// <summary>
        /// The heights at which wall props may be placed. GenerateWall sorts them ascending before
        /// use.
        /// </summary>
        public List<int> height; // height of wall
    }

    [Serializable]
    public struct WallPropData
    {
        public WallType wallType;
        public Side wallSide;
    }

    [Serializable]
    public enum WallRandomType : int
    {
        ByRange = 0,
        Random
    }

    [Serializable]
    public enum WallType : int
    {
        Default = 0,
        Railing
    }
}
