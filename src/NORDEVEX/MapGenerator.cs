/*
 * Builds a tiled game map from a level's configuration: one main room plus optional extra rooms
 * placed around it by side. Each room is first described as data, as a dictionary of grid cells
 * keyed (i, j, k). That data is filled in passes for doors, windows, walls, floor, pit walls and
 * decor, and empty cells are then pruned. Only after every room's data is complete are GameObjects
 * instantiated, with ECS entities, avoid zones and enemy-spawn blocks for pieces flagged to need
 * them. The ECS world must exist and Initialize must have run before GenerateMap. The fields that
 * track spawned entities, colliders and copied materials are what ClearMap releases, and lights
 * are set up at the end of GenerateMap and again whenever the deferred render mode changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NORDEVEX.FSM;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using UnityEngine;
using UnityEngine.Rendering;
using Random = UnityEngine.Random;
using VContainer;

namespace NORDEVEX
{
    /// <summary>
    /// A scene component that owns the map-building state. The grid data lives in _roomsDataDict,
    /// and the spawned entities, collider entities and copied materials are tracked in lists.
    /// GenerateMap fills this state and ClearMap releases it, so a new map is expected to follow a
    /// ClearMap call.
    /// </summary>
    public class
        MapGenerator : MonoBehaviour, IMapGenerator
    {
        /// <summary>
        /// Raised once for each floor piece that is also instantiated as an ECS entity. It fires
        /// after the entity's Translation, Rotation and LocalToWorld have been written, and passes
        /// the floor piece data with it. Major and minor pieces never raise it.
        /// </summary>
        public event Action<Entity, FloorPiece> OnEntityInitiated;

        /// <summary>
        /// Maps each room's root GameObject to that room's grid data. GenerateRoomObject looks a
        /// room up through mapTransform.gameObject, so the key must be the exact root object.
        /// GenerateMap replaces this dictionary with a new instance, and ClearMap empties it.
        /// </summary>
        private Dictionary<GameObject, RoomData> _roomsDataDict = new Dictionary<GameObject, RoomData>();

        /// <summary>
        /// Holds the floor and outside collider GameObjects built for the main room.
        /// GenerateCollider replaces the list for each map.
        /// </summary>
        private List<GameObject> _colliderOutSide = new List<GameObject>();
        /// <summary>
        /// Holds the entities converted from the collider GameObjects. ClearMap destroys each one
        /// through the EntityManager. They are not destroyed with the GameObjects, because
        /// conversion makes separate entities.
        /// </summary>
        private List<Entity> _colliderOutSideEntity = new List<Entity>();
        /// <summary>
        /// Holds the per-piece copies of materials made for minor pieces that set
        /// useInstanceMaterial. ClearMap destroys and then clears them, because instantiated
        /// materials are not freed when their renderer's GameObject is destroyed.
        /// </summary>
        private List<Material> _instancedMaterials = new List<Material>();

        /// <summary>
        /// Saved by GenerateMap, because the later spawn and lighting passes read tileSize and the
        /// room data lists from it.
        /// </summary>
        private MapConfig _mapConfig;
        private Transform _mapTransform;
        /// <summary>
        /// Holds the entities instantiated for major and floor pieces that set instanEntityAndObj.
        /// ClearMap destroys them.
        /// </summary>
        private List<Entity> _propEntities = new List<Entity>();

        /// <summary>
        /// Holds the tile counts for each extra room, in creation order. GenerateMap only appends
        /// to this list, and List.Find returns the first match. ClearMap must therefore run between
        /// maps, or the Up and Down rooms would read the Left and Right sizes of an earlier map.
        /// </summary>
        private List<RoomSizeData> _roomSizeData = new List<RoomSizeData>();
        /// <summary>
        /// Located with FindObjectOfType in Initialize. Its victory event is subscribed there, and
        /// it collects positions where enemies must not spawn.
        /// </summary>
        private AutoSpawnManager _autoSpawnManager;
        /// <summary>
        /// Optional scene component. When it is present, its render-mode event triggers
        /// ConfigureLightAllMap.
        /// </summary>
        private DeferredRenderMode _deferredRenderMode;
        /// <summary>
        /// Turns a GameObject prefab into an entity prefab that EntityManager.Instantiate can copy.
        /// Both major and floor pieces go through it.
        /// </summary>
        private IEntityPropProvider _entityPropProvider;
        /// <summary>
        /// Receives avoid points for the elevator area and for pieces that set avoidInstanCorrupt.
        /// </summary>
        private ISpawnPropManager _spawnPropManager;
        private IChestSpawner _chestSpawner;
        /// <summary>
        /// Optional. Both calls on it use the null-conditional operator, so lights are still
        /// configured when none is resolved.
        /// </summary>
        private ILightEffectManager _lightEffectManager;
        /// <summary>
        /// Receives the spawned elevator GameObject and forwards that elevator's ready event.
        /// </summary>
        private IStageController _stageController;
        /// <summary>
        /// Read in ConfigureLightAllMap, which does nothing when UseMapGeneratorV2 is set.
        /// </summary>
        private ILevelSpawner _levelSpawner;
        /// <summary>
        /// Exposes the live dictionary, not a copy. GenerateMap assigns a new instance, so a
        /// reference taken before a new map is generated still points at the old rooms.
        /// </summary>
        public Dictionary<GameObject, RoomData> RoomsDataDict => _roomsDataDict;

        /// <summary>
        /// Optional. When it is unassigned, the main room gets no floor collider.
        /// </summary>
        [SerializeField] private GameObject floorColliderPrefab;
        /// <summary>
        /// Optional. When it is unassigned, none of the four boundary colliders are made.
        /// </summary>
        [SerializeField] private GameObject outSideColliderPrefab;
        /// <summary>
        /// Taken from the default injection world in Initialize. Every entity create, set and
        /// destroy in this class goes through it.
        /// </summary>
        private EntityManager _entityManager;
        private BlobAssetStore _blobAssetStore;
        /// <summary>
        /// Receives obstacle boxes for pieces that set enemyAvoid. RemovePropAvoid clears them as a
        /// group.
        /// </summary>
        private VectorFieldSystem _vectorFieldSystem;
        /// <summary>
        /// The root of the main room, recreated by each GenerateMap. GetElevatorKey,
        /// GetInstancedPieceData and GetMainFloorObjects all look up this object, and only
        /// main-room pieces cast shadows.
        /// </summary>
        private GameObject _mainMapObj;
        public GameObject MainMapObject => _mainMapObj;
        /// <summary>
        /// Optional callback set through SetHandler. When it is set, each spawned major and floor
        /// GameObject is passed to it after placement.
        /// </summary>
        private IMapGeneratorHandler _handler;

        /// <summary>
        /// Becomes true only at the end of Initialize, after every handle and service has been
        /// obtained.
        /// </summary>
        public bool Initialized { get; private set; }

        private void Awake()
        {
            // The ECS world may not exist yet when this object wakes. In that case setup is
            // deferred until the world-created event fires, and Initialize then runs once.
            if (!Initialized)
            {
                // TAGameManager.Instance is read without a null check, so that manager must
                // already exist when this component wakes.
                if (TAGameManager.Instance.IsECSWorldInitialized)
                {
                    Initialize();
                }
                else
                {
                    TAGameManager.Instance.eventEcsWorldCreated += Initialize;
                }
            }
        }
        
        /// <summary>
        /// Gets scene components, then ECS handles, then container services, then subscribes to
        /// events, and sets the Initialized flag last. Each later method assumes these handles are
        /// set.
        /// </summary>
        private void Initialize()
        {
            Debug.Log("Map Generator Initialize.");
            // Get Components
            _autoSpawnManager = FindObjectOfType<AutoSpawnManager>();
            // FindObjectOfType returns null when no such component exists in the scene. The
            // deferred render mode is checked before use, but the auto spawn manager is subscribed
            // right away, so the scene must contain one.
            _deferredRenderMode = FindObjectOfType<DeferredRenderMode>();

            // Initial ecs components
            _entityManager = World.DefaultGameObjectInjectionWorld.EntityManager;
            // The blob store must live as long as the converted collider entities. It is disposed
            // in OnDestroy.
            _blobAssetStore = new BlobAssetStore();
            // GetOrCreateSystem makes the vector field system if the world does not already have
            // it. AddPropToAvoid can therefore call into it without first checking that it exists.
            _vectorFieldSystem = World.DefaultGameObjectInjectionWorld.GetOrCreateSystem<VectorFieldSystem>();

            // Initial something
            _entityPropProvider = CoreLifetimeScope.SharedContainer.Resolve<IEntityPropProvider>();
            // Each of these services must be registered in the shared container before this
            // component initializes, because the fields are then used as resolved.
            _spawnPropManager = CoreLifetimeScope.SharedContainer.Resolve<ISpawnPropManager>();
            _chestSpawner = CoreLifetimeScope.SharedContainer.Resolve<IChestSpawner>();
            _lightEffectManager = CoreLifetimeScope.SharedContainer.Resolve<ILightEffectManager>();
            _stageController = CoreLifetimeScope.SharedContainer.Resolve<IStageController>();
            _levelSpawner = CoreLifetimeScope.SharedContainer.Resolve<ILevelSpawner>();

            // Events
            _autoSpawnManager.eventVictory += HandleOnVictory;
            // DeferredRenderMode is optional in the scene. When it is missing, lights are
            // configured only once, during GenerateMap.
            if (_deferredRenderMode)
            {
                // Each render-mode switch calls ConfigureLightAllMap again, which makes a fresh
                // URandom. The set of lights left on is therefore rerolled every time.
                _deferredRenderMode.OnChangeDeferredRenderMode += ConfigureLightAllMap;
            }
            
            // Set after the event subscriptions, so the flag means the component is fully wired.
            Initialized = true;
        }

        /// <summary>
        /// Detaches the same two handlers that Initialize attached. The deferred render mode is
        /// again checked first, because it may be absent.
        /// </summary>
        private void OnDestroy()
        {
            if (_deferredRenderMode)
            {
                _deferredRenderMode.OnChangeDeferredRenderMode -= ConfigureLightAllMap;
            }

            _autoSpawnManager.eventVictory -= HandleOnVictory;
            // This disposes the blob store created in Initialize. OnDestroy assumes Initialize has
            // run, since _autoSpawnManager and _blobAssetStore are used without null checks.
            _blobAssetStore.Dispose();
        }

        /// <summary>
        /// This returns the world-space centre of the main room on the ground plane. roomSize.y is
        /// the depth along z.
        /// </summary>
        public Vector3 GetMapCenter(MapConfig mapConfig)
        {
            // The centre is the room's offset plus half its size, and y is fixed at ground level.
            // For example, offset (10, 0, 20) and room size (40, 30) give (30, 0, 35).
            return new Vector3(
                mapConfig.offsetPosition.x + mapConfig.roomSize.x / 2f,
                0,
                mapConfig.offsetPosition.z + mapConfig.roomSize.y / 2f
            );
        }

        /// <summary>
        /// Spawns one environment effect for the whole map at the main room's centre. Its particle
        /// area and emission rate are then sized from the main room's dimensions plus the effect's
        /// padding.
        /// </summary>
        private void GenerateEnvironmentFX(EnvironmentEffectConfig envFx, Transform mapTransform, MapConfig mapConfig)
        {
            // The effect is parented to the map root, not to the main room object, so it is
            // removed along with the map root's children.
            var go = Instantiate(envFx.prefab, mapTransform);
            go.transform.position = GetMapCenter(mapConfig);

            // Set up particle system
            var ps = go.GetComponent<ParticleSystem>();
            // The particle area covers the room plus padding, and the emission rate scales with
            // that area. For example, 40 x 40 with padding 0 and a rate of 0.1 gives 160 particles
            // per second.
            float width = mapConfig.roomSize.x + envFx.padding;
            float height = mapConfig.roomSize.y + envFx.padding;

            // ShapeModule is a struct that forwards writes to its particle system, so setting
            // scale through this local changes the system without any write-back.
            var psShape = ps.shape;
            // The z scale of 5 is the fixed thickness of the emitter shape. x and y follow the
            // room, which assumes the prefab's shape is rotated to lie flat.
            psShape.scale = new Vector3(width, height, 5);

            // EmissionModule works the same way as the shape module, so the new rate applies
            // directly.
            var psEmission = ps.emission;
            // A constant MinMaxCurve is used, so the emission rate does not vary over time.
            psEmission.rateOverTime = new ParticleSystem.MinMaxCurve(envFx.particleRate * width * height);
        }

        #region MapGenerator

        /// <summary>
        /// Configures the main room, runs its data passes and colliders, then does the same for
        /// each extra room without colliders. It then spawns every room's objects, adds environment
        /// effects, and configures lights. It assumes Initialize has run and that ClearMap has
        /// emptied the previous map's tracked state.
        /// </summary>
        public void GenerateMap(LevelData levelData, Transform mapTransform)
        {
            // LevelData carries the map layout in a MapConfig, which holds room size, tile size,
            // heights, offset and the piece data for every room.
            var mapConfig = levelData.mapData;
            // The config is kept for the spawn and light passes. Those passes read tileSize from
            // the main config for every room, including extra rooms with their own tile size.
            _mapConfig = mapConfig;
            _mapTransform = mapTransform;
            // One generator is shared by every room, so all random picks in a map draw from the
            // same sequence. The extra rooms also use UnityEngine.Random for their sizes, and some
            // prefab picks do too, so those values do not come from this generator.
            URandom uRandom = new URandom();

            // The main room's piece data: wall, floor, door, window, pit and decor definitions,
            // plus the weighted set choices.
            var mainMapData = mapConfig.mapData.mainMapData;
            // Tile counts are floored, so any remainder of the room size that does not fill a
            // whole tile is dropped. For example, a room of 42 units with a tile size of 4 gives
            // 10 tiles.
            var numbersWidth = Mathf.FloorToInt(mapConfig.roomSize.x / mapConfig.tileSize);
            var numbersHeight = Mathf.FloorToInt(mapConfig.roomSize.y / mapConfig.tileSize);
            // The number of pit layers below the main room's floor. It sets how many negative-k
            // keys InitRoomPositionData creates.
            var numbersDeep = mapConfig.numbersDeep;
            // The object name records the floored tile counts, not the world size.
            _mainMapObj = new GameObject(
                "Main " + mainMapData.mapName + ", Size: (" + numbersWidth + ", " + numbersHeight + ")");
            _mainMapObj.transform.SetParent(mapTransform);
            // The main room's origin is the configured offset. Every extra room's position is
            // computed from this same offset.
            _mainMapObj.transform.position = mapConfig.offsetPosition;

            // The main room is always the first entry added. ConfigureLightAllMap relies on the
            // dictionary listing rooms in insertion order: index 0 is the main room, and index i
            // is extraMapDatas[i - 1].
            _roomsDataDict = new Dictionary<GameObject, RoomData>()
            {
                {
                    _mainMapObj,
                    new RoomData()
                    {
                        positionData = new Dictionary<Vector3, PositionData>(),
                        decorRandomInsideRoomPositionData = new Dictionary<Vector3, PositionData>(),
                        listPositionHavePlacedMajorPiece = new List<Vector3>(),
                        listPositionRandomInRoom = new List<Vector3>(),
                        activeObjects =
                            new Dictionary<PieceKey, GameObject>()
                    }
                }
            };

            // A set ID is used only when the map data contains it; otherwise set 0 is used. The
            // random pick is called once for the test and again for the value.
            var randomIDDataSet = mainMapData.ContainSetData(GetRandomIDDataSet(uRandom, mainMapData))
                ? GetRandomIDDataSet(uRandom, mainMapData)
                : 0;
            // Logs the set that will drive every piece lookup for the main room.
            Debug.Log($"Main Map Data Set ID {randomIDDataSet}");

            // The steps must run in this order. Position keys have to exist before pieces are
            // placed. Empty keys are removed before any object is spawned.
            InitRoomPositionData(_mainMapObj, numbersWidth, numbersHeight, mapConfig.numbersHeight, numbersDeep);
            // The grid height passed just above is mapConfig.numbersHeight, while the wall passes
            // use the heights stored in the chosen set. The tile size is passed so decor can use
            // it.
            GeneratePiecesPositionData(_mainMapObj, mainMapData, randomIDDataSet, numbersWidth, numbersHeight,
                numbersDeep, mapConfig.tileSize, uRandom);
            // After pruning, the dictionary holds only cells with something placed. The spawn pass
            // then walks fewer entries.
            RemoveKeyHaveNoData(_mainMapObj);
            // Colliders are built only for the main room. Extra rooms get no floor or outside
            // colliders.
            GenerateCollider(_mainMapObj.transform, mapConfig.roomSize.x, mapConfig.roomSize.y);

            // With no extra rooms, the code goes straight to spawning the main room.
            if (mapConfig.mapData.extraMapDatas.Count > 0)
            {
                // Each extra room goes through the same steps as the main room in a fixed order:
                // size, tile counts, recorded size, root object, side placement, set roll, then
                // the three data passes.
                for (var i = 0; i < mapConfig.mapData.extraMapDatas.Count; i++)
                {
                    var extraMapData = mapConfig.mapData.extraMapDatas[i];
                    // The piece data of the extra room, which can differ from the main room's
                    // walls, floors and decor.
                    var mapData = extraMapData.extraMapData;
                    // A random size is drawn per axis from min to max, with both bounds inclusive
                    // for floats. Otherwise the room copies the main room size.
                    var roomSize = extraMapData.randomSize
                        ? new Vector2(Random.Range(extraMapData.minRoomSize.x, extraMapData.maxRoomSize.x),
                            Random.Range(extraMapData.minRoomSize.y, extraMapData.maxRoomSize.y))
                        : mapConfig.roomSize;

                    // When the width follows the main room, the main room's tile size is used.
                    // Otherwise the extra room's own tile size is used. The same room size can
                    // therefore give different tile counts.
                    numbersWidth = !extraMapData.scaleSize && extraMapData.scaleFollowMainMapSizeX
                        ? Mathf.FloorToInt(mapConfig.roomSize.x / mapConfig.tileSize)
                        : Mathf.FloorToInt(roomSize.x /
                                           extraMapData.tileSize);
                    // The length count follows the same rule as the width count, but reads
                    // scaleFollowMainMapSizeZ and roomSize.y.
                    numbersHeight = !extraMapData.scaleSize && extraMapData.scaleFollowMainMapSizeZ
                        ? Mathf.FloorToInt(mapConfig.roomSize.y / mapConfig.tileSize)
                        : Mathf.FloorToInt(roomSize.y /
                                           extraMapData.tileSize);
                    // The sizes are recorded in list order. Up and Down rooms with scaleSize read
                    // the Left and Right entries from this list. Those sides must therefore come
                    // earlier in extraMapDatas, or Find returns a default entry with size zero.
                    _roomSizeData.Add(new RoomSizeData()
                    {
                        side = extraMapData.side,
                        roomSize = new Vector2Int(numbersWidth, numbersHeight)
                    });

                    // The name shows this room's tile counts. Up and Down rooms that widen rename
                    // it once the final count is known.
                    var extraMapObj = new GameObject("Extra " + mapData.mapName + " " + extraMapData.side +
                                                     ", Size: (" + numbersWidth + ", " + numbersHeight + ")");
                    // Extra rooms are siblings of the main room under the map root, not its
                    // children. Their positions are therefore absolute offsets in the map root's
                    // space.
                    extraMapObj.transform.SetParent(mapTransform);
                    // Each extra room starts with empty collections, like the main room.
                    // InitRoomPositionData then fills them.
                    _roomsDataDict.Add(extraMapObj,
                        new RoomData()
                        {
                            positionData = new Dictionary<Vector3, PositionData>(),
                            decorRandomInsideRoomPositionData = new Dictionary<Vector3, PositionData>(),
                            listPositionHavePlacedMajorPiece =
                                new List<Vector3>(),
                            listPositionRandomInRoom = new List<Vector3>(),
                            activeObjects = new Dictionary<PieceKey, GameObject>()
                        });

                    // Starts from the main room's origin. Middle and Ignore keep this value, and
                    // the other sides replace it.
                    var positionExtra = mapConfig.offsetPosition;
                    // The side decides where the room sits around the main room and whether
                    // scaleSize stretches it to span neighbouring rooms.
                    switch (extraMapData.side)
                    {
                        // For example, a main room of (40, 40) with this room at 10 x 10 tiles of
                        // size 4 gives offset + (-40, 0, 20 - 20) = offset + (-40, 0, 0). The room
                        // ends exactly where the main room starts on x.
                        case PlacePosition.Up:
                            // The Up room sits one room width before the main room on x and is
                            // centred on it along z. Its tile size sets how far it is pushed back.
                            positionExtra = mapConfig.offsetPosition + new Vector3(-numbersWidth * extraMapData.tileSize,
                                0, mapConfig.roomSize.y / 2f - numbersHeight * extraMapData.tileSize / 2f);

                            // With scaleSize set, the Up room is lengthened along z to cover the
                            // main room and the Left and Right rooms. It then keeps its width.
                            if (extraMapData.scaleSize)
                            {
                                var sizeRight = _roomSizeData.Find(x => x.side == PlacePosition.Right);
                                var sizeLeft = _roomSizeData.Find(x => x.side == PlacePosition.Left);
                                var heightRight = sizeRight.roomSize.y;
                                var heightLeft = sizeLeft.roomSize.y;
                                // This is integer tile math. For example, a main room 40 long with
                                // a tile size of 4, a right room 5 high and a left room 5 high
                                // give 10 + 5 + 5 = 20 tiles. The room then spans the main room
                                // plus both side rooms.
                                numbersHeight = mapConfig.roomSize.y /
                                                extraMapData.tileSize + heightRight + heightLeft;
                                extraMapObj.name = "Extra " + mapData.mapName + " " + extraMapData.side +
                                                   ", Size: (" +
                                                   numbersWidth + ", " + numbersHeight + ")";
                                // The room is moved back by the left room's height so it starts
                                // level with the left room's edge. The tile count is turned into a
                                // world distance with this room's tile size.
                                positionExtra.z -= heightLeft * extraMapData.tileSize;
                            }

                            break;
                        // For example, a main room of (40, 40) gives offset + (40, 0, 20). This is
                        // the x where the main room ends, at half its length.
                        case PlacePosition.Down:
                            // The Down room starts right after the main room on x, at the main
                            // room's mid length.
                            positionExtra = mapConfig.offsetPosition +
                                            new Vector3(mapConfig.roomSize.x, 0, mapConfig.roomSize.y / 2f);
                            // The Down room is stretched in the same way as the Up room, but its z
                            // position is then replaced outright instead of shifted.
                            if (extraMapData.scaleSize)
                            {
                                var sizeRight = _roomSizeData.Find(x => x.side == PlacePosition.Right);
                                var sizeLeft = _roomSizeData.Find(x => x.side == PlacePosition.Left);
                                var heightRight = sizeRight.roomSize.y;
                                var heightLeft = sizeLeft.roomSize.y;
                                numbersHeight = mapConfig.roomSize.y /
                                                extraMapData.tileSize + heightRight + heightLeft;
                                extraMapObj.name = "Extra " + mapData.mapName + " " + extraMapData.side +
                                                   ", Size: (" +
                                                   numbersWidth + ", " + numbersHeight + ")";

                                // The z value is set outright, not offset. It assumes the left
                                // room's tiles are 4 units each. For example, heightLeft 5 with a
                                // main length of 40 gives -20 - 20 = -40.
                                positionExtra.z = -heightLeft * 4f - mapConfig.roomSize.y / 2f;
                            }

                            break;
                        // For example, a main room of (40, 40) and a 10-tile room of tile size 4
                        // give offset + (20 - 20, 0, 40) = offset + (0, 0, 40).
                        case PlacePosition.Right:
                            // The Right room is centred on the main room along x and starts at the
                            // far end of its length.
                            positionExtra = mapConfig.offsetPosition + new Vector3(
                                mapConfig.roomSize.x / 2f - numbersWidth * extraMapData.tileSize / 2f,
                                0, mapConfig.roomSize.y);
                            // With scaleSize set, the Right room is widened along x to cover the
                            // Up room, the main room and the Down room.
                            if (extraMapData.scaleSize)
                            {
                                var sizeUp = mapConfig.mapData.GetExtraMapDataBySide(PlacePosition.Up);
                                var sizeDown = mapConfig.mapData.GetExtraMapDataBySide(PlacePosition.Down);
                                // This uses the largest possible width of the Up and Down rooms,
                                // not the size they actually rolled. The widened room may
                                // therefore not match their real edges.
                                var upWidth = sizeUp.randomSize ? sizeUp.maxRoomSize.x : mapConfig.roomSize.x;
                                var downWidth = sizeDown.randomSize ? sizeDown.maxRoomSize.x : mapConfig.roomSize.x;
                                // For example, main width 40, up 40 and down 40 with a tile size
                                // of 4 give (40 + 40 + 40) / 4 = 30 tiles.
                                numbersWidth = (mapConfig.roomSize.x + upWidth + downWidth) / extraMapData.tileSize;

                                // Shifting left by the Up width moves the widened room's start to
                                // the Up room's start. For example, an x of offset 0 with an Up
                                // width of 40 gives -40, and 30 tiles of 4 then span -40 to 80.
                                positionExtra.x -= upWidth;
                            }

                            break;
                        // The Left room mirrors the Right room on the near side of the main room
                        // along z.
                        case PlacePosition.Left:
                            // The Left room is centred along x and placed its own full length
                            // before the main room on z.
                            positionExtra = mapConfig.offsetPosition + new Vector3(
                                mapConfig.roomSize.x / 2f - numbersWidth * extraMapData.tileSize / 2f,
                                0, -numbersHeight * extraMapData.tileSize);
                            // Widening works as it does for the Right room: the same width sum and
                            // the same shift by the Up width.
                            if (extraMapData.scaleSize)
                            {
                                var sizeUp = mapConfig.mapData.GetExtraMapDataBySide(PlacePosition.Up);
                                var sizeDown = mapConfig.mapData.GetExtraMapDataBySide(PlacePosition.Down);
                                var upWidth = sizeUp.randomSize ? sizeUp.maxRoomSize.x : mapConfig.roomSize.x;
                                var downWidth = sizeDown.randomSize ? sizeDown.maxRoomSize.x : mapConfig.roomSize.x;
                                numbersWidth = (mapConfig.roomSize.x + upWidth + downWidth) / extraMapData.tileSize;

                                // The shift assumes the Up room lies before the main room on x, as
                                // the Up case places it.
                                positionExtra.x -= upWidth;
                            }

                            break;
                        // Middle and Ignore keep the main room's offset, so the room overlaps it
                        // unless the per-room offset below moves it.
                        case PlacePosition.Middle:
                            // Middle keeps the main room's offset.
                            break;
                        case PlacePosition.Ignore:
                            break;
                    }
                    // The per-room offset from the config is added after the side-based placement,
                    // so it adjusts the computed spot rather than replacing it.
                    positionExtra += extraMapData.offsetPosition;
                    // The final world placement is set before the data passes, but those passes
                    // only use grid indices. Position matters only once objects are spawned.
                    extraMapObj.transform.position = positionExtra;

                    // Extra rooms roll their own set from their own set table, using the same
                    // shared generator.
                    var randomIDDataSetExtra = mapData.ContainSetData(GetRandomIDDataSet(uRandom, mapData))
                        ? GetRandomIDDataSet(uRandom, mapData)
                        : 0;
                    // The grid uses this extra room's own height and depth settings, not the main
                    // room's.
                    InitRoomPositionData(extraMapObj, numbersWidth, numbersHeight, extraMapData.numbersHeight,
                        extraMapData.numbersDeep);
                    // The extra room's own tile size is passed to the decor pass. Spawning still
                    // scales by the main config's tileSize.
                    GeneratePiecesPositionData(extraMapObj, mapData, randomIDDataSetExtra, numbersWidth, numbersHeight,
                        extraMapData.numbersDeep, extraMapData.tileSize, uRandom);
                    // The extra room is pruned in the same way as the main room, before any
                    // spawning.
                    RemoveKeyHaveNoData(extraMapObj);
                }
            }

            // Objects are spawned only after every room's data is complete, so no room is
            // instantiated from half-built data.
            foreach (var roomObject in _roomsDataDict.Keys)
            {
                // Rooms are spawned in dictionary insertion order, so the main room's objects come
                // first.
                GenerateRoomObject(roomObject.transform);
            }

            // Each configured effect is instantiated once per map, at the main room's centre,
            // whatever extra rooms exist.
            foreach (var envFx in _mapConfig.mapData.environmentEffects)
            {
                GenerateEnvironmentFX(envFx, mapTransform, mapConfig);
            }

            // The map is lit as if deferred mode is on. Later mode changes arrive through the
            // DeferredRenderMode event.
            ConfigureLightAllMap(true);
            // This is skipped when no light effect manager was resolved.
            _lightEffectManager?.InitializeLightEffects(mapTransform);
        }

        /// <summary>
        /// These lists are rebuilt for each map. ClearMap destroys the entities tracked here, so
        /// they must hold only this map's colliders.
        /// </summary>
        private void GenerateCollider(Transform mapTransform, float roomSizeX, float roomSizeZ)
        {
            // New lists are made instead of clearing the old ones, so these lists only ever hold
            // the colliders of the latest main room.
            _colliderOutSide = new List<GameObject>();
            _colliderOutSideEntity = new List<Entity>();
            // The settings share the component's blob store, so blob data built during conversion
            // stays valid until OnDestroy disposes it.
            var mapSettings =
                GameObjectConversionSettings.FromWorld(World.DefaultGameObjectInjectionWorld, _blobAssetStore);
            if (floorColliderPrefab != null)
            {
                // The floor is a child of the room root, so its local position is in room space,
                // starting at the room's corner.
                var floor = Instantiate(floorColliderPrefab, mapTransform);
                // The floor collider is centred on the room and scaled to its full size. It keeps
                // the prefab's own height and y position.
                floor.transform.localPosition =
                    new Vector3(roomSizeX / 2, floorColliderPrefab.transform.position.y, roomSizeZ / 2);
                // Only x and z follow the room size. For example, a 40 x 30 room gives scale (40,
                // prefabY, 30) at local (20, prefabY, 15).
                floor.transform.localScale =
                    new Vector3(roomSizeX, floorColliderPrefab.transform.localScale.y, roomSizeZ);
                floor.transform.name = "Floor Collider";
                // In editor debug mode only GameObjects are made. No entities are converted or
                // tracked.
                if (!debugInEditor)
                {
                    // Conversion makes a separate entity copy of the hierarchy, and the GameObject
                    // stays in the scene. Both must be cleaned up: the entity through the list,
                    // the object through ClearMap's child clearing.
                    var e = GameObjectConversionUtility.ConvertGameObjectHierarchy(floor, mapSettings);
                    // The entity gets a world position built from the room's world position plus the
                    // local offset, because the converted entity is not parented to the map.
                    var positionFloor = mapTransform.position + floor.transform.localPosition;
                    // Translation is replaced so the entity sits where the floor GameObject sits
                    // in world space, including the room's position.
                    _entityManager.SetComponentData(e, new Translation()
                    {
                        Value = positionFloor
                    });
                    // NonUniformScale is added so the entity's collider is stretched like the
                    // GameObject. The outside colliders below get neither override.
                    _entityManager.AddComponentData(e, new NonUniformScale()
                    {
                        Value = floor.transform.localScale
                    });
                    // The floor entity goes in the same list as the outside entities, so ClearMap
                    // destroys it with them.
                    _colliderOutSideEntity.Add(e);
                }

                // The GameObject is tracked even in editor debug mode, where no entity was made.
                _colliderOutSide.Add(floor);
            }


            // Four outside colliders are each one room size, placed one full room away on each
            // side of the room. Their object names do not match the variable they are stored in.
            if (outSideColliderPrefab != null)
            {
                // For example, a 40 x 40 room puts this block at local (-20, 0, 20) with scale
                // (40, 10, 40). It covers x from -40 to 0, the full room length, on the near x
                // side.
                var left = Instantiate(outSideColliderPrefab, mapTransform);
                left.transform.localPosition = new Vector3(-roomSizeX / 2, 0, roomSizeZ / 2);
                left.transform.localScale = new Vector3(roomSizeX, 10, roomSizeZ);
                left.transform.name = "Up Side Collider";
                if (!debugInEditor)
                {
                    var e = GameObjectConversionUtility.ConvertGameObjectHierarchy(left, mapSettings);
                    _colliderOutSideEntity.Add(e);
                }

                // For a 40 x 40 room, this block is at local (60, 0, 20) and covers x from 40 to
                // 80, just past the room's far x edge.
                var down = Instantiate(outSideColliderPrefab, mapTransform);
                down.transform.localPosition = new Vector3(roomSizeX + roomSizeX / 2, 0, roomSizeZ / 2);
                down.transform.localScale = new Vector3(roomSizeX, 10, roomSizeZ);
                down.transform.name = "Down Side Collider";
                if (!debugInEditor)
                {
                    var e = GameObjectConversionUtility.ConvertGameObjectHierarchy(down, mapSettings);
                    _colliderOutSideEntity.Add(e);
                }

                // For a 40 x 40 room, this block is at local (20, 0, -20) and covers z from -40 to
                // 0, in front of the room's near z edge.
                var up = Instantiate(outSideColliderPrefab, mapTransform);
                up.transform.localPosition = new Vector3(roomSizeX / 2, 0, -roomSizeZ / 2);
                up.transform.localScale = new Vector3(roomSizeX, 10, roomSizeZ);
                up.transform.name = "Left Side Collider";
                if (!debugInEditor)
                {
                    var e = GameObjectConversionUtility.ConvertGameObjectHierarchy(up, mapSettings);
                    _colliderOutSideEntity.Add(e);
                }

                // For a 40 x 40 room, this block is at local (20, 0, 60) and covers z from 40 to
                // 80, beyond the room's far z edge.
                var right = Instantiate(outSideColliderPrefab, mapTransform);
                right.transform.localPosition = new Vector3(roomSizeX / 2, 0, roomSizeZ + roomSizeZ / 2);
                right.transform.localScale = new Vector3(roomSizeX, 10, roomSizeZ);
                right.transform.name = "Right Side Collider";
                if (!debugInEditor)
                {
                    var e = GameObjectConversionUtility.ConvertGameObjectHierarchy(right, mapSettings);
                    _colliderOutSideEntity.Add(e);
                }

                // All four GameObjects are tracked at once, after all four have been made.
                _colliderOutSide.Add(left);
                _colliderOutSide.Add(down);
                _colliderOutSide.Add(up);
                _colliderOutSide.Add(right);
            }
        }

        /// <summary>
        /// This rolls one entry from setChanceData, weighted by its chance, and returns that
        /// entry's setID. Duplicate entries resolve to the first index found by IndexOf.
        /// </summary>
        private int GetRandomIDDataSet(URandom uRandom, MapPiecesData mapPiecesData)
        {
            // The table maps weighted ranges to indices into setChanceData, not to set IDs. The ID
            // is read back from the entry afterwards.
            var chanceTable = new ChanceTable<int>();
            var list = mapPiecesData.setChanceData;
            foreach (var dataSetChance in list)
            {
                // IndexOf scans the list for each entry, so the table's index always points to the
                // first equal entry.
                chanceTable.AddRange(dataSetChance.chance, list.IndexOf(dataSetChance));
            }

            // Roll draws from the shared generator, so this call moves the map's random sequence
            // forward.
            var index = chanceTable.Roll(uRandom);
            // The set ID is returned, not the index. Callers then pass it to
            // GetPiecePrefabDataSet.
            return mapPiecesData.setChanceData[index].setID;
        }

        /// <summary>
        /// This creates an empty cell for every (i, j, k) with i from 0 to width and j from 0 to
        /// length, both inclusive. The inclusive range gives one extra column and row, so edges can
        /// sit on tile borders. k runs from 0 to height inclusive, plus -1 down to -deep for pit
        /// walls. For example, width 10, length 10, height 3 and deep 3 give 11 * 11 * 7 = 847
        /// keys.
        /// </summary>
        private void InitRoomPositionData(GameObject key, int width, int lenght, int height, int deep)
        {
            // A key that is not a room is ignored, and no cells are added.
            if (_roomsDataDict.ContainsKey(key))
            {
                // positionData is a Dictionary, which is a reference type, so adding through this
                // local changes the stored room's grid.
                var roomData = _roomsDataDict[key];
                // Width and length are tile counts, so i runs over the columns along x and j over
                // the rows along z.
                for (var i = 0; i <= width; i++)
                {
                    for (var j = 0; j <= lenght; j++)
                    {
                        // Every cell starts unplaced, with ID Init, side Ignore, unit scale and
                        // placeOption each. The later passes look for placed == false to find free
                        // cells.
                        for (var k = 0; k <= height; k++)
                        {
                            // Dictionary.Add throws if the key exists, so each room's data must
                            // start empty before this runs.
                            roomData.positionData.Add(new Vector3(i, j, k),
                                new PositionData()
                                {
                                    majorPiece = new MajorPiece()
                                    {
                                        pieceID = PieceID.Init,
                                        piecePrefab = null,
                                        placed = false,
                                        side = PlacePosition.Ignore,
                                        transformData = new TransformData()
                                        {
                                            offsetPosition = Vector3.zero,
                                            offsetRotate = Vector3.zero,
                                            randomRotate = Vector3.zero,
                                            scale = Vector3.one,
                                            enemyAvoid = false,
                                            avoidSpawnEnemy = false,
                                            blockShape = BlockShape.Square
                                        },
                                        placeOption = PlaceOption.each,
                                        decorPlaceOptionType = new List<DecorPlaceOptionType>()
                                    },
                                    minorPieces = new List<MinorPiece>()
                                });
                        }

                        // Pit keys use negative k, starting at -1. For example, deep 3 adds -1, -2
                        // and -3, and deep 0 adds none.
                        for (var j1 = -1; j1 >= -deep; j1--)
                        {
                            roomData.positionData.Add(new Vector3(i, j, j1),
                                new PositionData()
                                {
                                    majorPiece = new MajorPiece()
                                    {
                                        pieceID = PieceID.Init,
                                        piecePrefab = null,
                                        placed = false,
                                        side = PlacePosition.Ignore,
                                        transformData = new TransformData()
                                        {
                                            offsetPosition = Vector3.zero,
                                            offsetRotate = Vector3.zero,
                                            randomRotate = Vector3.zero,
                                            scale = Vector3.one,
                                            enemyAvoid = false,
                                            avoidSpawnEnemy = false,
                                            blockShape = BlockShape.Square
                                        },
                                        placeOption = PlaceOption.each,
                                        decorPlaceOptionType = new List<DecorPlaceOptionType>()
                                    },
                                    minorPieces = new List<MinorPiece>()
                                });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Doors and windows are placed before walls, and walls skip cells that are already placed,
        /// so openings are never overwritten. Floors come after the edges. Decor comes last because
        /// it reads each major piece's placeOption and decorPlaceOptionType.
        /// </summary>
        private void GeneratePiecesPositionData(GameObject key, MapPiecesData mapPiecesData, int dataSetID, int width,
            int lenght, int deep, int tileSize, URandom uRandom)
        {
            // A key that is not a room is ignored, so no pass runs.
            if (_roomsDataDict.ContainsKey(key))
            {
                // The room's grid is passed to every sub-pass. They read and write this same
                // dictionary and its placed-cell list.
                var roomData = _roomsDataDict[key];

                // A missing wall side disables that wall pass and sets its height to 0, which the
                // door, window and decor passes treat as no wall on that edge.
                var containWall_Up = mapPiecesData.ContainID(PieceID.Wall_Up);
                var containWall_Down = mapPiecesData.ContainID(PieceID.Wall_Down);
                var containWall_Left = mapPiecesData.ContainID(PieceID.Wall_Left);
                var containWall_Right = mapPiecesData.ContainID(PieceID.Wall_Right);

                // Wall heights come from the chosen set and are 0 when the wall is missing. A zero
                // height also keeps doors, windows and decor off that side.
                var numberHeightWallUp = containWall_Up
                    ? mapPiecesData.GetPieceDataByID(PieceID.Wall_Up).GetPiecePrefabDataSet(dataSetID).numbersHeight
                    : 0;
                var numberHeightWallDown = containWall_Down
                    ? mapPiecesData.GetPieceDataByID(PieceID.Wall_Down).GetPiecePrefabDataSet(dataSetID).numbersHeight
                    : 0;
                var numberHeightWallLeft = containWall_Left
                    ? mapPiecesData.GetPieceDataByID(PieceID.Wall_Left).GetPiecePrefabDataSet(dataSetID).numbersHeight
                    : 0;
                var numberHeightWallRight = containWall_Right
                    ? mapPiecesData.GetPieceDataByID(PieceID.Wall_Right).GetPiecePrefabDataSet(dataSetID).numbersHeight
                    : 0;

                // Pit walls need only their ID to be present. Their depth comes from the room, not
                // the set.
                var containDeepWall_Up = mapPiecesData.ContainID(PieceID.DeepWall_Up);
                var containDeepWall_Down = mapPiecesData.ContainID(PieceID.DeepWall_Down);
                var containDeepWall_Left = mapPiecesData.ContainID(PieceID.DeepWall_Left);
                var containDeepWall_Right = mapPiecesData.ContainID(PieceID.DeepWall_Right);

                // Doors and windows count only when the chosen set has at least one prefab, so an
                // empty set skips them entirely.
                var containDoor = mapPiecesData.ContainID(PieceID.Doors) &&
                                  mapPiecesData.GetPieceDataByID(PieceID.Doors).GetPiecePrefabDataSet(dataSetID)
                                      .piecesPrefabData.Count >
                                  0;
                var containWindow = mapPiecesData.ContainID(PieceID.Windows) &&
                                    mapPiecesData.GetPieceDataByID(PieceID.Windows).GetPiecePrefabDataSet(dataSetID)
                                        .piecesPrefabData.Count >
                                    0;

                // The number of doors is read from the piece data itself, not from the chosen set.
                var numbersDoor = containDoor ? mapPiecesData.GetPieceDataByID(PieceID.Doors).numbersDoor : 0;
                var numberWindow = containWindow ? mapPiecesData.GetPieceDataByID(PieceID.Windows).numberWindow : 0;
                // Doors run first, so the wall pass sees their cells as placed and leaves
                // openings.
                if (containDoor && numbersDoor > 0)
                {
                    GenerateDoorPositionData(key, mapPiecesData,
                        dataSetID, numbersDoor, width, lenght, roomData, uRandom,
                        numberHeightWallUp,
                        numberHeightWallDown,
                        numberHeightWallLeft,
                        numberHeightWallRight);
                }

                if (containWindow && numberWindow > 0)
                {
                    // Windows run after doors. They skip door cells through the placed-cell list
                    // and fill wall faces above ground as well.
                    GenerateWindowPositionData(key, mapPiecesData,
                        dataSetID, numberWindow, width, lenght, roomData, uRandom,
                        numberHeightWallUp,
                        numberHeightWallDown,
                        numberHeightWallLeft,
                        numberHeightWallRight);
                }

                if (containWall_Up)
                {
                    // Each wall side runs on its own. Its cells never overlap the other sides'
                    // cells because of the corner split inside the wall pass.
                    GenerateWallPositionData(key, mapPiecesData, dataSetID, PieceID.Wall_Up, width, lenght, roomData,
                        uRandom);
                }

                if (containWall_Down)
                {
                    GenerateWallPositionData(key, mapPiecesData, dataSetID, PieceID.Wall_Down, width, lenght, roomData,
                        uRandom);
                }

                if (containWall_Left)
                {
                    GenerateWallPositionData(key, mapPiecesData, dataSetID, PieceID.Wall_Left, width, lenght, roomData,
                        uRandom);
                }

                if (containWall_Right)
                {
                    GenerateWallPositionData(key, mapPiecesData, dataSetID, PieceID.Wall_Right, width, lenght, roomData,
                        uRandom);
                }

                // The floor pass runs whether or not the room has walls, so the piece data must
                // contain a Floor entry.
                GenerateFloorPositionData(mapPiecesData, dataSetID, width, lenght, roomData,
                    uRandom);

                if (containDeepWall_Up)
                {
                    // Pit walls fill the negative-k rings. They are stored as minor pieces, so the
                    // order against the floor pass does not matter for placement.
                    GenerateDeepPositionData(mapPiecesData, dataSetID, PieceID.DeepWall_Up, width, lenght, deep,
                        roomData,
                        uRandom);
                }

                if (containDeepWall_Down)
                {
                    GenerateDeepPositionData(mapPiecesData, dataSetID, PieceID.DeepWall_Down, width, lenght, deep,
                        roomData,
                        uRandom);
                }

                if (containDeepWall_Left)
                {
                    GenerateDeepPositionData(mapPiecesData, dataSetID, PieceID.DeepWall_Left, width, lenght, deep,
                        roomData,
                        uRandom);
                }

                if (containDeepWall_Right)
                {
                    GenerateDeepPositionData(mapPiecesData, dataSetID, PieceID.DeepWall_Right, width, lenght, deep,
                        roomData,
                        uRandom);
                }

                // Decor runs last, because it reads the placeOption and decorPlaceOptionType left
                // on major pieces by the earlier passes.
                if (mapPiecesData.ContainID(PieceID.Decor))
                {
                    GenerateDecorPositionData(key, mapPiecesData, dataSetID, width, lenght,
                        roomData, uRandom, tileSize,
                        numberHeightWallUp,
                        numberHeightWallDown,
                        numberHeightWallLeft,
                        numberHeightWallRight);
                }
            }
        }

        /// <summary>
        /// Doors go only on ground-level cells (k = 0) of sides that have walls. The first two
        /// cells and the last one of each edge are left out, so doors stay clear of corners.
        /// </summary>
        private void GenerateDoorPositionData(GameObject key, MapPiecesData mapPiecesData, int dataSetID,
            int numbersDoor, int width,
            int lenght, RoomData roomData, URandom uRandom,
            int numberHeightWallUp = 0,
            int numberHeightWallDown = 0,
            int numberHeightWallLeft = 0,
            int numberHeightWallRight = 0)
        {
            // Maps each candidate edge cell to the side its door would face.
            var positionEdgePick = new Dictionary<Vector3, PlacePosition>();
            var maxHeight = Mathf.Max(numberHeightWallUp, numberHeightWallDown, numberHeightWallLeft,
                numberHeightWallRight);
            // The loop walks the whole top layer but only keeps edge cells of sides whose wall
            // height is above 0.
            for (var i = 0; i <= width; i++)
            {
                for (var j = 0; j <= lenght; j++)
                {
                    if (
                        (i == 0 && numberHeightWallUp > 0 ||
                         (i == width && numberHeightWallDown > 0 ||
                          (j == 0 && numberHeightWallLeft > 0 ||
                           (j == lenght && numberHeightWallRight > 0))))
                    )
                    {
                        // Doors are anchored at ground level, k = 0. Taller doors claim the cells
                        // above through their size.
                        var position = new Vector3(i, j, 0);
                        var canAdd = true;
                        var favorPlace = PlacePosition.Ignore;
                        // For example, with length 10, an Up door may use j = 2 to 8 on the edge i
                        // = 0.
                        if (i == 0 && j < lenght - 1 && j > 1 && numberHeightWallUp > 0)
                        {
                            favorPlace = PlacePosition.Up;
                        }
                        else if (i == width && j > 1 && j < lenght - 1 && numberHeightWallDown > 0)
                        {
                            favorPlace = PlacePosition.Down;
                        }
                        else if (j == 0 && i > 1 && i < width - 1 && numberHeightWallLeft > 0)
                        {
                            favorPlace = PlacePosition.Left;
                        }
                        else if (j == lenght && i > 1 && i < width - 1 && numberHeightWallRight > 0)
                        {
                            favorPlace = PlacePosition.Right;
                        }
                        else
                        {
                            // Corner cells and the cells next to corners fall through every
                            // branch, so they never become door candidates.
                            canAdd = false;
                        }

                        if (canAdd)
                        {
                            // Each cell is added once, with the first side that accepts it.
                            positionEdgePick.Add(position, favorPlace);
                        }
                    }
                }
            }

            // At most numbersDoor distinct edge cells are picked. A rolled prefab that does not
            // allow that side is skipped, not rerolled, so fewer doors may appear.
            var listPositionPick = positionEdgePick.Keys.ToList().Pick(numbersDoor, uRandom);

            // Built once per call, then reused for every picked cell.
            var chanceTable = new ChanceTable<int>();
            // The door list comes from the chosen set, so different sets can offer different door
            // prefabs.
            var list = mapPiecesData.GetPieceDataByID(PieceID.Doors).GetPiecePrefabDataSet(dataSetID).piecesPrefabData;
            foreach (var prefab in list)
            {
                if (prefab.prefab != null)
                {
                    // Only entries with a prefab join the table. Index values are list positions,
                    // so list[Roll] maps back to the entry.
                    chanceTable.AddRange(prefab.chance, list.IndexOf(prefab));
                }
            }

            // Each picked cell gets its own prefab roll from the shared generator.
            foreach (var position in listPositionPick)
            {
                // The roll returns a list index, so list must be the same list the table was built
                // from.
                var piecePrefabData = list[chanceTable.Roll(uRandom)];
                // A door is used only if its placePositions include the side this cell faces.
                // Otherwise the pick produces nothing.
                if (!positionEdgePick.ContainsKey(position) || piecePrefabData.placePositions.Contains(positionEdgePick[position]))
                {
                    // Variant choice uses UnityEngine.Random, not the shared generator, so it is
                    // not tied to the map's sequence.
                    var pieceToSpawn = piecePrefabData.haveMorePrefabs
                        ? piecePrefabData.prefabs[UnityEngine.Random.Range(0, piecePrefabData.prefabs.Count)]
                        : piecePrefabData.prefab;
                    if (roomData.positionData.ContainsKey(position))
                    {
                        var positionData = roomData.positionData[position];
                        // A cell already claimed by an earlier, larger door is left alone.
                        if (!positionData.majorPiece.placed)
                        {
                            var canPlace = true;
                            // A door with a size also claims its neighbouring cells. Every covered
                            // cell must exist and be free, or the whole door is dropped.
                            if (piecePrefabData.size != Vector3Int.zero)
                            {
                                // The loops stop early once any covered cell fails, through the
                                // canPlace checks at each level.
                                for (var x = 0; x < piecePrefabData.size.x; x++)
                                {
                                    if (!canPlace)
                                        break;
                                    for (var y = 0; y < piecePrefabData.size.y; y++)
                                    {
                                        if (!canPlace)
                                            break;
                                        for (int z = 0; z < piecePrefabData.size.z; z++)
                                        {
                                            Vector3 checkPosition;
                                            // The size axes map differently per side: y is always
                                            // height (k). On Left, x runs along i and z runs along
                                            // j.
                                            switch (positionEdgePick[position])
                                            {
                                                // For example, an Up door at (0, 5, 0) with size (1,
                                                // 2, 2) checks (0, 5, 0), (0, 4, 0), (0, 5, 1) and
                                                // (0, 4, 1). On the Up side, x does not move the
                                                // cell.
                                                case PlacePosition.Left:
                                                    checkPosition = new Vector3(position.x + x, position.y + z,
                                                        position.z + y);
                                                    break;
                                                case PlacePosition.Up:
                                                    checkPosition = new Vector3(position.x, position.y - z,
                                                        position.z + y);
                                                    break;
                                                case PlacePosition.Right:
                                                    checkPosition = new Vector3(position.x - x, position.y,
                                                        position.z + y);
                                                    break;
                                                case PlacePosition.Down:
                                                    checkPosition = new Vector3(position.x + x, position.y + z,
                                                        position.z + y);
                                                    break;
                                                default:
                                                    checkPosition = position;
                                                    break;
                                            }

                                            // A covered cell that falls outside the grid counts
                                            // the same as a taken cell.
                                            if (!roomData.positionData.ContainsKey(checkPosition) ||
                                                roomData.positionData[checkPosition].majorPiece.placed)
                                            {
                                                canPlace = false;
                                                break;
                                            }
                                        }
                                    }
                                }

                                // The same footprint is walked again, now writing every cell.
                                // Between the check and the write no other cell changes, so every
                                // cell checked free is still free.
                                if (canPlace)
                                {
                                    for (var x = 0; x < piecePrefabData.size.x; x++)
                                    {
                                        for (var y = 0; y < piecePrefabData.size.y; y++)
                                        {
                                            for (int z = 0; z < piecePrefabData.size.z; z++)
                                            {
                                                Vector3 checkPosition;
                                                switch (positionEdgePick[position])
                                                {
                                                    case PlacePosition.Left:
                                                        checkPosition = new Vector3(position.x + x, position.y + z,
                                                            position.z + y);
                                                        break;
                                                    case PlacePosition.Up:
                                                        checkPosition = new Vector3(position.x, position.y - z,
                                                            position.z + y);
                                                        break;
                                                    case PlacePosition.Right:
                                                        checkPosition = new Vector3(position.x - x, position.y,
                                                            position.z + y);
                                                        break;
                                                    case PlacePosition.Down:
                                                        checkPosition = new Vector3(position.x + x, position.y + z,
                                                            position.z + y);
                                                        break;
                                                    default:
                                                        checkPosition = position;
                                                        break;
                                                }

                                                // Covered cells are marked placed, so walls and
                                                // windows skip them. They carry no prefab, so only
                                                // the anchor cell spawns an object.
                                                if (roomData.positionData.ContainsKey(checkPosition))
                                                {
                                                    // PositionData is copied out, changed and written
                                                    // back, so the dictionary sees the change only
                                                    // through the assignment below.
                                                    var tempPositionData = roomData.positionData[checkPosition];

                                                    // The footprint includes the anchor itself at (0, 0,
                                                    // 0), so the anchor's stored entry is marked here.
                                                    // The anchor copy then overwrites it.
                                                    tempPositionData.majorPiece.placed = true;

                                                    // This edits the anchor's local copy. The anchor is
                                                    // written back to the dictionary only after the
                                                    // loop, when canPlace is still true.
                                                    positionData.majorPiece.piecePrefab = null;
                                                    positionData.majorPiece.transformData = new TransformData()
                                                    {
                                                        offsetPosition = piecePrefabData.offsetPosition,
                                                        offsetRotate = piecePrefabData.offsetRotate,
                                                        randomRotate = Vector3.zero,
                                                        scale = Vector3.one,
                                                        enemyAvoid = piecePrefabData.enemyAvoid,
                                                        avoidSpawnEnemy = piecePrefabData.avoidSpawnEnemy,
                                                        blockShape = piecePrefabData.blockShape
                                                    };
                                                    positionData.majorPiece.side =
                                                        positionEdgePick[position];
                                                    positionData.majorPiece.pieceID =
                                                        PieceID.Doors;
                                                    // Covered cells carry the door's placeOption and
                                                    // decor option types, so decor placed later on them
                                                    // follows the door's rules.
                                                    tempPositionData.majorPiece.placeOption =
                                                        piecePrefabData.placeOption;
                                                    tempPositionData.majorPiece.decorPlaceOptionType =
                                                        piecePrefabData.decorPlaceOptionType;

                                                    tempPositionData.majorPiece.transformData.instanEntityAndObj =
                                                        piecePrefabData.instanEntityAndObj;
                                                    tempPositionData.majorPiece.transformData.avoidInstanCorrupt =
                                                        piecePrefabData.avoidInstanCorrupt;

                                                    roomData.positionData[checkPosition] = tempPositionData;
                                                    // The placed-cell list is what the window and wall
                                                    // passes check to skip door cells.
                                                    roomData.listPositionHavePlacedMajorPiece.Add(checkPosition);
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                            // A door whose size is zero is a single cell, so canPlace stays true
                            // and only the anchor is written.
                            if (canPlace)
                            {
                                // The anchor is the only cell that keeps a prefab, and so the only
                                // one that spawns an object.
                                positionData.majorPiece.placed = true;
                                positionData.majorPiece.piecePrefab = pieceToSpawn;
                                positionData.majorPiece.transformData = new TransformData()
                                {
                                    offsetPosition = piecePrefabData.offsetPosition,
                                    offsetRotate = piecePrefabData.offsetRotate,
                                    randomRotate = Vector3.zero,
                                    scale = Vector3.one,
                                    enemyAvoid = piecePrefabData.enemyAvoid,
                                    avoidSpawnEnemy = piecePrefabData.avoidSpawnEnemy,
                                    blockShape = piecePrefabData.blockShape
                                };
                                positionData.majorPiece.side = positionEdgePick[position];
                                positionData.majorPiece.pieceID = PieceID.Doors;
                                positionData.majorPiece.placeOption = piecePrefabData.placeOption;
                                positionData.majorPiece.decorPlaceOptionType = piecePrefabData.decorPlaceOptionType;

                                positionData.majorPiece.transformData.instanEntityAndObj =
                                    piecePrefabData.instanEntityAndObj;
                                positionData.majorPiece.transformData.avoidInstanCorrupt =
                                    piecePrefabData.avoidInstanCorrupt;

                                // The write-back is needed because positionData is a copy, and
                                // without it the door would not exist in the grid.
                                roomData.positionData[position] = positionData;
                                // Recording the anchor here makes the window and wall passes skip
                                // it as well.
                                roomData.listPositionHavePlacedMajorPiece.Add(position);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Window candidates are edge cells at every height below that side's wall height. Cells
        /// already taken by a door are excluded.
        /// </summary>
        private void GenerateWindowPositionData(GameObject key, MapPiecesData mapPiecesData, int dataSetID,
            int numbersWindow, int width,
            int lenght, RoomData roomData, URandom uRandom, int numberHeightWallUp = 0,
            int numberHeightWallDown = 0,
            int numberHeightWallLeft = 0,
            int numberHeightWallRight = 0)
        {
            // Maps each candidate window cell to the side it faces.
            var positionEdgePick = new Dictionary<Vector3, PlacePosition>();
            var maxHeight = Mathf.Max(numberHeightWallUp, numberHeightWallDown, numberHeightWallLeft,
                numberHeightWallRight);
            for (var i = 0; i <= width; i++)
            {
                for (var j = 0; j <= lenght; j++)
                {
                    // Candidates run up the wall faces, not only along the ground. k stays below
                    // the tallest wall, and each side is limited by its own height.
                    for (var k = 0; k < maxHeight; k++)
                    {
                        if (
                            (i == 0 && numberHeightWallUp > 0 &&

                             k < numberHeightWallUp ||

                             (i == width && numberHeightWallDown > 0 &&

                              k < numberHeightWallDown ||

                              (j == 0 && numberHeightWallLeft > 0 &&

                               k < numberHeightWallLeft ||

                               (j == lenght && numberHeightWallRight > 0 &&

                                k < numberHeightWallRight))))
                        )
                        {
                            var position = new Vector3(i, j, k);
                            var canAdd = true;
                            var favorPlace = PlacePosition.Ignore;
                            // Corners are split between sides. (0, length) becomes Right and
                            // (width, 0) becomes Left, so each corner column faces one way.
                            if (i == 0 && j != lenght &&
                                numberHeightWallUp > 0)
                            {
                                favorPlace = PlacePosition.Up;
                            }
                            else if (i == width && j != 0 && numberHeightWallDown > 0)
                            {
                                favorPlace = PlacePosition.Down;
                            }
                            else if (j == 0 && numberHeightWallLeft > 0)
                            {
                                favorPlace = PlacePosition.Left;
                            }
                            else if (j == lenght && numberHeightWallRight > 0)
                            {
                                favorPlace = PlacePosition.Right;
                            }
                            else
                            {
                                canAdd = false;
                            }

                            // Cells already holding a door are left out here, but door-covered
                            // cells also stay blocked later through placed.
                            if (!roomData.listPositionHavePlacedMajorPiece.Contains(position) && canAdd)
                            {
                                positionEdgePick.Add(position, favorPlace);
                            }
                        }
                    }
                }
            }

            // Window picks are drawn from all heights at once, so some may fall outside the height
            // range and be dropped below.
            var listPositionPick = positionEdgePick.Keys.ToList().Pick(numbersWindow, uRandom);

            var chanceTable = new ChanceTable<int>();
            var list = mapPiecesData.GetPieceDataByID(PieceID.Windows).GetPiecePrefabDataSet(dataSetID)
                .piecesPrefabData;
            foreach (var prefab in list)
            {
                // Entries count only when they have something to spawn. This means prefabs for
                // variant entries, or a single prefab otherwise.
                if (prefab.haveMorePrefabs ? prefab.prefabs != null && prefab.prefabs.Count != 0 : prefab.prefab != null)
                {
                    chanceTable.AddRange(prefab.chance, list.IndexOf(prefab));
                }
            }
            
            // The height range comes from the window piece data, not the chosen set.
            var heightRangeCondition = mapPiecesData.GetPieceDataByID(PieceID.Windows).heightRangeCondition;
            // The allowed height range is clamped into the walls' range. For example, a condition
            // of (-1, 5) with maxHeight 3 gives (0, 3). Picks outside it are dropped, not
            // replaced.
            var heightRangeClamp = new Vector2Int((heightRangeCondition.x < 0) ? 0 : heightRangeCondition.x, (heightRangeCondition.y > maxHeight) ? maxHeight : heightRangeCondition.y);

            foreach (var position in listPositionPick)
            {
                // The prefab is rolled before the height check, so a dropped pick still uses up a
                // roll.
                var piecePrefabData = list[chanceTable.Roll(uRandom)];
                // The variant is chosen with UnityEngine.Random, even when the pick is later
                // dropped.
                var pieceToSpawn = piecePrefabData.haveMorePrefabs
                    ? piecePrefabData.prefabs[UnityEngine.Random.Range(0, piecePrefabData.prefabs.Count)]
                    : piecePrefabData.prefab;
                if (roomData.positionData.ContainsKey(position))
                {
                    if (position.z < heightRangeClamp.x || position.z > heightRangeClamp.y)
                    {
                        continue;
                    }
                    // As with doors, the rolled prefab must allow the cell's side, or the pick
                    // produces no window.
                    if (!positionEdgePick.ContainsKey(position) || piecePrefabData.placePositions.Contains(positionEdgePick[position]))
                    {
                        var positionData = roomData.positionData[position];
                        // Windows claim only their single cell. No size footprint is checked or
                        // marked.
                        if (!positionData.majorPiece.placed)
                        {
                            positionData.majorPiece.placed = true;
                            positionData.majorPiece.piecePrefab = pieceToSpawn;
                            positionData.majorPiece.transformData = new TransformData()
                            {
                                offsetPosition = piecePrefabData.offsetPosition,
                                offsetRotate = piecePrefabData.offsetRotate,
                                randomRotate = Vector3.zero,
                                scale = Vector3.one,
                                enemyAvoid = piecePrefabData.enemyAvoid,
                                avoidSpawnEnemy = piecePrefabData.avoidSpawnEnemy,
                                blockShape = piecePrefabData.blockShape
                            };
                            // The side falls back to Ignore when the cell is not a candidate. That
                            // case gives the piece no facing rotation.
                            positionData.majorPiece.side =
                                positionEdgePick.ContainsKey(position) ? positionEdgePick[position] : PlacePosition.Ignore;
                            positionData.majorPiece.pieceID =
                                PieceID.Windows;
                            positionData.majorPiece.placeOption = piecePrefabData.placeOption;
                            positionData.majorPiece.decorPlaceOptionType = piecePrefabData.decorPlaceOptionType;

                            positionData.majorPiece.transformData.instanEntityAndObj =
                                piecePrefabData.instanEntityAndObj;
                            positionData.majorPiece.transformData.avoidInstanCorrupt =
                                piecePrefabData.avoidInstanCorrupt;

                            // The write-back stores the changed copy, and adding to the placed
                            // list makes the wall pass leave this cell open.
                            roomData.positionData[position] = positionData;
                            roomData.listPositionHavePlacedMajorPiece.Add(position);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each wall fills every cell on its edge, up to the set's height. Cells that already hold
        /// a door or window are skipped.
        /// </summary>
        private void GenerateWallPositionData(GameObject key, MapPiecesData mapPiecesData, int dataSetID,
            PieceID wallId, int width,
            int lenght, RoomData roomData, URandom uRandom)
        {
            // Maps each cell of this one wall to its side. It is built fresh for each wall ID.
            var positionEdgePick = new Dictionary<Vector3, PlacePosition>();
            // Wall height comes from this wall's set entry. For example, a height of 3 fills k =
            // 0, 1 and 2.
            var numberHeight = mapPiecesData.GetPieceDataByID(wallId).GetPiecePrefabDataSet(dataSetID).numbersHeight;
            for (var i = 0; i <= width; i++)
            {
                for (var j = 0; j <= lenght; j++)
                {
                    for (var k = 0; k < numberHeight; k++)
                    {
                        // Only the edge that matches wallId is kept. The other three edges belong
                        // to their own calls.
                        if (
                            (i == 0 &&
                             wallId == PieceID.Wall_Up ||

                             (i == width &&
                              wallId == PieceID.Wall_Down ||

                              (j == 0 &&
                               wallId == PieceID.Wall_Left ||

                               (j == lenght &&
                                wallId == PieceID.Wall_Right))))
                        )
                        {
                            var position = new Vector3(i, j, k);
                            var canAdd = true;
                            var favorPlace = PlacePosition.Ignore;
                            // Each corner column goes to exactly one wall. Up takes (0, 0), Left
                            // takes (width, 0), Down takes (width, length) and Right takes (0,
                            // length), so corners are never placed twice.
                            if (i == 0 && j != lenght &&
                                wallId == PieceID.Wall_Up)
                            {
                                favorPlace = PlacePosition.Up;
                            }
                            else if (i == width && j != 0 && wallId == PieceID.Wall_Down)
                            {
                                favorPlace = PlacePosition.Down;
                            }
                            else if (j == 0 && i != 0 &&
                                     wallId == PieceID.Wall_Left)
                            {
                                favorPlace = PlacePosition.Left;
                            }
                            else if (j == lenght && i != width && wallId == PieceID.Wall_Right)
                            {
                                favorPlace = PlacePosition.Right;
                            }
                            else
                            {
                                canAdd = false;
                            }

                            // Door and window cells are left out here, so the wall leaves a gap
                            // where an opening already stands.
                            if (!roomData.listPositionHavePlacedMajorPiece.Contains(position) && canAdd)
                            {
                                positionEdgePick.Add(position, favorPlace);
                            }
                        }
                    }
                }
            }

            var chanceTable = new ChanceTable<int>();
            var list = mapPiecesData.GetPieceDataByID(wallId).GetPiecePrefabDataSet(dataSetID).piecesPrefabData;
            foreach (var prefab in list)
            {
                // Entries with nothing to spawn are left out of the table, so they can never be
                // rolled.
                if (prefab.haveMorePrefabs ? prefab.prefabs != null && prefab.prefabs.Count != 0 : prefab.prefab != null)
                {
                    chanceTable.AddRange(prefab.chance, list.IndexOf(prefab));
                }
            }

            // Each cell rolls its own prefab, so a wall can mix its set's variants.
            foreach (var position in positionEdgePick.Keys)
            {
                // Each wall cell rolls from the shared generator, so wall length affects every
                // roll after it.
                var piecePrefabData = list[chanceTable.Roll(uRandom)];
                var pieceToSpawn = piecePrefabData.haveMorePrefabs
                    ? piecePrefabData.prefabs[UnityEngine.Random.Range(0, piecePrefabData.prefabs.Count)]
                    : piecePrefabData.prefab;
                if (roomData.positionData.ContainsKey(position))
                {
                    var positionData = roomData.positionData[position];
                    // Covered door cells are marked placed but are not always in the placed list,
                    // so this check also stops walls from filling them.
                    if (!positionData.majorPiece.placed)
                    {
                        positionData.majorPiece.placed = true;
                        positionData.majorPiece.piecePrefab = pieceToSpawn;
                        positionData.majorPiece.transformData = new TransformData()
                        {
                            offsetPosition = piecePrefabData.offsetPosition,
                            offsetRotate = piecePrefabData.offsetRotate,
                            randomRotate = Vector3.zero,
                            scale = Vector3.one,
                            enemyAvoid = piecePrefabData.enemyAvoid,
                            avoidSpawnEnemy = piecePrefabData.avoidSpawnEnemy,
                            blockShape = piecePrefabData.blockShape
                        };
                        // The side drives the rotation at spawn time: Up -90°, Down 90°, Left
                        // 180°, Right 0°.
                        positionData.majorPiece.side = positionEdgePick[position];
                        positionData.majorPiece.pieceID = wallId;
                        positionData.majorPiece.placeOption = piecePrefabData.placeOption;
                        positionData.majorPiece.decorPlaceOptionType = piecePrefabData.decorPlaceOptionType;

                        positionData.majorPiece.transformData.instanEntityAndObj =
                            piecePrefabData.instanEntityAndObj;
                        positionData.majorPiece.transformData.avoidInstanCorrupt =
                            piecePrefabData.avoidInstanCorrupt;

                        // The write-back stores the wall, and recording the cell makes it count as
                        // occupied for later checks.
                        roomData.positionData[position] = positionData;
                        roomData.listPositionHavePlacedMajorPiece.Add(position);
                    }
                }
            }
        }

        /// <summary>
        /// Floor tiles use i from 0 to width - 1 and j from 0 to length - 1, since they fill the
        /// space between the inclusive edge lines.
        /// </summary>
        private void GenerateFloorPositionData(MapPiecesData mapPiecesData, int dataSetID, int width,
            int lenght, RoomData roomData, URandom uRandom)
        {
            // These cells are filled last, by the weighted table. The elevator and the Center,
            // Edges and RandomInRoom prefabs claim cells first, and later cells skip them.
            var listHavePlacePositions = new List<Vector3>();
            // For example, width 10 and length 10 give 100 ground cells from (0, 0, 0) to (9, 9,
            // 0).
            for (var i = 0; i < width; i++)
            {
                for (var j = 0; j < lenght; j++)
                {
                    var position = new Vector3(i, j, 0);
                    listHavePlacePositions.Add(position);
                }
            }

            // Only prefabs without a Center, Edges or RandomInRoom place position are added to
            // this table, in the prefab loop below.
            var chanceTable = new ChanceTable<int>();
            // The piece data must contain a Floor entry, whatever the set.
            var pieceData = mapPiecesData.GetPieceDataByID(PieceID.Floor);
            var list = pieceData.GetPiecePrefabDataSet(dataSetID).piecesPrefabData;
            
            // elevator
            if (mapPiecesData.ContainID(PieceID.Elevator))
            {
                // The elevator is placed before any other floor, so it always claims its cells
                // first.
                var elevatorData = mapPiecesData.GetPieceDataByID(PieceID.Elevator);
                var elevatorList = elevatorData.GetPiecePrefabDataSet(dataSetID).piecesPrefabData;

                // The elevator row is 2 in rooms at least 8 tiles long, otherwise 1.
                var midIndH = lenght >= 8 ? 2 : 1;
                // For example, width 6 gives midI 2 and a range of [3, 4), so the elevator column
                // is 3.
                var midI = Mathf.FloorToInt((float) width / 3);
                // Random.Range on ints excludes the upper bound. For example, width 10 gives midI
                // 3 and a range of [4, 6), so the elevator lands at i = 4 or 5.
                var offsetI = Random.Range((midI + midI / 2), midI * 2);
                // The column is then clamped into 1 to width - 2, so the elevator never sits on
                // the first or last column.
                if (offsetI >= width - 1)
                    offsetI = width - 2;
                if (offsetI == 0)
                    offsetI = 1;

                // Every entry in the elevator list is written to the same anchor cell, so a later
                // entry replaces the anchor's floor piece from an earlier one.
                foreach (var piecePrefabData in elevatorList)
                {
                    // The anchor is at column offsetI and row midIndH, on the ground layer.
                    var position = new Vector3(offsetI, midIndH, 0);
                    if (roomData.positionData.ContainsKey(position))
                    {
                        var positionData = roomData.positionData[position];
                        // The anchor keeps both the visual prefab and the entity prefab, so the
                        // spawn pass can create both for it.
                        var floorPiece = new FloorPiece()
                        {
                            pieceID = PieceID.Elevator,
                            piecePrefab = piecePrefabData.haveMorePrefabs
                                ? piecePrefabData.prefabs[UnityEngine.Random.Range(0, piecePrefabData.prefabs.Count)]
                                : piecePrefabData.prefab,
                            entityPrefab = piecePrefabData.entityPrefab,
                            placed = true,
                            size = piecePrefabData.size,
                            transformData = new TransformData()
                            {
                                offsetPosition = piecePrefabData.offsetPosition,
                                offsetRotate = piecePrefabData.offsetRotate,
                                randomRotate = Vector3.zero,
                                scale = Vector3.one,
                                enemyAvoid = piecePrefabData.enemyAvoid,
                                avoidSpawnEnemy = piecePrefabData.avoidSpawnEnemy,
                                blockShape = piecePrefabData.blockShape,
                                instanEntityAndObj = piecePrefabData.instanEntityAndObj,
                                avoidInstanCorrupt = piecePrefabData.avoidInstanCorrupt
                            },
                        };
                        // The changed copy is written back, because PositionData is read out of
                        // the dictionary by value.
                        positionData.floorPiece = floorPiece;
                        roomData.positionData[position] = positionData;

                        // Cells covered by the elevator get a floor piece with no prefab. They
                        // count as placed and block other floors, but only the anchor spawns an
                        // object.
                        for (int x = 0; x < piecePrefabData.size.x; x++)
                        {
                            // left <=> right
                            for (int y = 0; y < piecePrefabData.size.y; y++)
                            {
                                // The anchor is skipped here, because it was already written with
                                // its prefab.
                                if (x == 0 && y == 0) continue;
                                //up <=> down
                                var newPos = new Vector3(position.x + x, position.y + y, 0);
                                if (!roomData.positionData.ContainsKey(newPos)) continue;
                                // A covered cell that already has a floor keeps it, so an earlier
                                // elevator entry's claim is not replaced.
                                if (roomData.positionData[newPos].floorPiece.placed) continue;

                                var newPositionData = roomData.positionData[newPos];
                                floorPiece = new FloorPiece()
                                {
                                    pieceID = PieceID.Elevator,
                                    piecePrefab = null,
                                    entityPrefab = piecePrefabData.entityPrefab,
                                    placed = true,
                                    size = piecePrefabData.size,
                                    transformData = new TransformData()
                                    {
                                        offsetPosition = piecePrefabData.offsetPosition,
                                        offsetRotate = piecePrefabData.offsetRotate,
                                        randomRotate = Vector3.zero,
                                        scale = Vector3.one,
                                        enemyAvoid = piecePrefabData.enemyAvoid,
                                        avoidSpawnEnemy = piecePrefabData.avoidSpawnEnemy,
                                        blockShape = piecePrefabData.blockShape,
                                        instanEntityAndObj = piecePrefabData.instanEntityAndObj,
                                        avoidInstanCorrupt = piecePrefabData.avoidInstanCorrupt
                                    },
                                };
                                newPositionData.floorPiece = floorPiece;
                                roomData.positionData[newPos] = newPositionData;
                            }
                        }

                        // Avoid points are registered only when the prop manager was resolved.
                        if (_spawnPropManager != null)
                        {
                            // Each tile counts as 4 world units here, whatever tileSize is. The
                            // spot is turned into world space through the root transform.
                            var pos = new Vector3(position.x * 4, 0, position.y * 4) +  (Vector3)base.transform.root.TransformPoint(_mainMapObj.transform.position);
                            
                            // A 1-unit avoid point is added for every unit the elevator covers.
                            // For example, a 2 x 2 elevator adds 8 * 8 = 64 points.
                            for (int x = 0; x < piecePrefabData.size.x * 4; x++)
                            {
                                // left <=> right
                                for (int y = 0; y < piecePrefabData.size.y * 4; y++)
                                {
                                    // The point is passed through the root transform a second
                                    // time, so it matches world space only when the root has no
                                    // offset.
                                    Vector3 newPos = base.transform.root.TransformPoint(
                                        new Vector3(pos.x +x , 0, pos.z + y));
                                    // Each point has a radius of 1 and the tag Elevator.
                                    _spawnPropManager.AddPositionToAvoidCorrupt(
                                        newPos,
                                        1f,
                                        "Elevator");
                                }
                            }
                        }
                    }
                }
            }

            
            // Floor
            foreach (var prefab in list)
            {
                // A prefab with nothing to spawn is ignored entirely. It is neither placed nor
                // added to the fill table.
                if (prefab.haveMorePrefabs ? prefab.prefabs != null && prefab.prefabs.Count != 0 : prefab.prefab != null)
                {
                    // Center prefabs claim a block starting at the room's centre cell before the
                    // random fill runs.
                    if (prefab.placePositions.Contains(PlacePosition.Center))
                    {
                        // For example, width 10 gives half 5, which is odd, so x = 5. Width 8
                        // gives half 4, which is even, so x = 3.
                        var centerX = width / 2 % 2 == 0 ? width / 2 - 1 : width / 2;
                        // The length uses the same rule. For example, length 8 gives half 4, which
                        // is even, so y = 3.
                        var centerY = lenght / 2 % 2 == 0 ? lenght / 2 - 1 : lenght / 2;
                        // A Center prefab that would cross the room border on either side is
                        // skipped.
                        if (centerX - prefab.size.x < 0 ||
                            centerX + prefab.size.x > width ||
                            centerY - prefab.size.y < 0 ||
                            centerY + prefab.size.y > lenght)
                            continue;

                        var listPositionToCheck = new Vector3[]
                        {
                            new Vector3(centerX, centerY, 0),
                        };

                        // Only the single centre cell is tried. If any covered cell already holds
                        // a floor, the prefab is skipped.
                        foreach (var position in listPositionToCheck)
                        {
                            // Any floor already placed in the footprint blocks the whole prefab.
                            // Cells outside the grid do not block it.
                            var canSpawn = true;
                            for (var x = 0; x < prefab.size.x; x++)
                            {
                                for (var y = 0; y < prefab.size.y; y++)
                                {
                                    var newPos = new Vector3(position.x + x, position.y + y, 0);
                                    if (roomData.positionData.ContainsKey(newPos))
                                    {
                                        var positionDataCheck = roomData.positionData[newPos];
                                        if (positionDataCheck.floorPiece.placed)
                                        {
                                            canSpawn = false;
                                        }
                                    }
                                }
                            }

                            if (!canSpawn) continue;

                            // The anchor must exist in the grid. The bounds check above keeps it
                            // inside for any non-negative size.
                            if (roomData.positionData.ContainsKey(position))
                            {
                                var positionData = roomData.positionData[position];
                                // The anchor gets a variant chosen with UnityEngine.Random, and it
                                // is the only cell of the block that spawns an object.
                                var floorPiece = new FloorPiece()
                                {
                                    pieceID = PieceID.Floor,
                                    piecePrefab = prefab.haveMorePrefabs
                                        ? prefab.prefabs[UnityEngine.Random.Range(0, prefab.prefabs.Count)]
                                        : prefab.prefab,
                                    entityPrefab = prefab.entityPrefab,
                                    placed = true,
                                    size = prefab.size,
                                    transformData = new TransformData()
                                    {
                                        offsetPosition = prefab.offsetPosition,
                                        offsetRotate = prefab.offsetRotate,
                                        randomRotate = Vector3.zero,
                                        scale = Vector3.one,
                                        enemyAvoid = prefab.enemyAvoid,
                                        avoidSpawnEnemy = prefab.avoidSpawnEnemy,
                                        blockShape = prefab.blockShape,
                                        instanEntityAndObj = prefab.instanEntityAndObj,
                                        avoidInstanCorrupt = prefab.avoidInstanCorrupt
                                    },
                                };
                                positionData.floorPiece = floorPiece;
                                roomData.positionData[position] = positionData;

                                // The rest of the footprint is marked placed with no prefab, so
                                // the fill pass skips those cells.
                                for (var x = 0; x < prefab.size.x; x++)
                                {
                                    // left <=> right
                                    for (var y = 0; y < prefab.size.y; y++)
                                    {
                                        if (x == 0 && y == 0) continue;
                                        //up <=> down
                                        var newPos = new Vector3(position.x + x, position.y + y, 0);
                                        if (!roomData.positionData.ContainsKey(newPos)) continue;
                                        // A covered cell that already has a floor keeps it.
                                        if (roomData.positionData[newPos].floorPiece.placed) continue;

                                        var newPositionData = roomData.positionData[newPos];
                                        floorPiece = new FloorPiece()
                                        {
                                            pieceID = PieceID.Floor,
                                            piecePrefab = null,
                                            placed = true,
                                            size = prefab.size,
                                            transformData = new TransformData()
                                            {
                                                offsetPosition = prefab.offsetPosition,
                                                offsetRotate = prefab.offsetRotate,
                                                randomRotate = Vector3.zero,
                                                scale = Vector3.one,
                                                enemyAvoid = prefab.enemyAvoid,
                                                avoidSpawnEnemy = prefab.avoidSpawnEnemy,
                                                blockShape = prefab.blockShape,
                                                instanEntityAndObj = prefab.instanEntityAndObj,
                                                avoidInstanCorrupt = prefab.avoidInstanCorrupt
                                            },
                                        };
                                        newPositionData.floorPiece = floorPiece;
                                        roomData.positionData[newPos] = newPositionData;
                                    }
                                }
                            }
                        }
                    }
                    else if (prefab.placePositions.Contains(PlacePosition.Edges))
                    {
                        // These are the four corner anchors, offset by the prefab's size so the
                        // piece fits inside the room.
                        var listPositionToCheck = new Vector3[]
                        {
                            new Vector3(0, 0, 0),
                            new Vector3(0, lenght - prefab.size.y, 0),
                            new Vector3(width - prefab.size.x, lenght - prefab.size.y, 0),
                            new Vector3(width - prefab.size.x, 0, 0)
                        };

                        // Each of the four corners is tried on its own, so one Edges prefab can
                        // appear up to four times. For example, width 10, length 8 and size (2, 2)
                        // try (0, 0), (0, 6), (8, 6) and (8, 0).
                        foreach (var position in listPositionToCheck)
                        {
                            // As with Center, a corner is skipped only when a footprint cell
                            // already holds a floor.
                            var canSpawn = true;
                            for (var x = 0; x < prefab.size.x; x++)
                            {
                                // left <=> right
                                for (var y = 0; y < prefab.size.y; y++)
                                {
                                    //up <=> down

                                    var newPos = new Vector3(position.x + x, position.y + y, 0);
                                    if (roomData.positionData.ContainsKey(newPos))
                                    {
                                        var positionDataCheck = roomData.positionData[newPos];
                                        if (positionDataCheck.floorPiece.placed)
                                        {
                                            canSpawn = false;
                                        }
                                    }
                                }
                            }

                            if (!canSpawn) continue;

                            // The anchor must exist in the grid. A size larger than the room would
                            // make it negative and fail this check.
                            if (roomData.positionData.ContainsKey(position))
                            {
                                var positionData = roomData.positionData[position];
                                var floorPiece = new FloorPiece()
                                {
                                    pieceID = PieceID.Floor,
                                    piecePrefab = prefab.haveMorePrefabs
                                        ? prefab.prefabs[UnityEngine.Random.Range(0, prefab.prefabs.Count)]
                                        : prefab.prefab,
                                    entityPrefab = prefab.entityPrefab,
                                    placed = true,
                                    size = prefab.size,
                                    transformData = new TransformData()
                                    {
                                        offsetPosition = prefab.offsetPosition,
                                        offsetRotate = prefab.offsetRotate,
                                        randomRotate = Vector3.zero,
                                        scale = Vector3.one,
                                        enemyAvoid = prefab.enemyAvoid,
                                        avoidSpawnEnemy = prefab.avoidSpawnEnemy,
                                        blockShape = prefab.blockShape,
                                        instanEntityAndObj = prefab.instanEntityAndObj,
                                        avoidInstanCorrupt = prefab.avoidInstanCorrupt
                                    },
                                };
                                // The anchor is written back with its prefab, and its covered
                                // cells are marked next.
                                positionData.floorPiece = floorPiece;
                                roomData.positionData[position] = positionData;

                                // Covered cells get placed floors with no prefab, so they block
                                // the fill pass and only the anchor spawns.
                                for (var x = 0; x < prefab.size.x; x++)
                                {
                                    // left <=> right
                                    for (var y = 0; y < prefab.size.y; y++)
                                    {
                                        //up <=> down
                                        if (x == 0 && y == 0) continue;
                                        var newPos = new Vector3(position.x + x, position.y + y, 0);
                                        if (!roomData.positionData.ContainsKey(newPos)) continue;
                                        if (roomData.positionData[newPos].floorPiece.placed) continue;

                                        var newPositionData = roomData.positionData[newPos];
                                        floorPiece = new FloorPiece()
                                        {
                                            pieceID = PieceID.Floor,
                                            piecePrefab = null,
                                            placed = true,
                                            size = prefab.size,
                                            transformData = new TransformData()
                                            {
                                                offsetPosition = prefab.offsetPosition,
                                                offsetRotate = prefab.offsetRotate,
                                                randomRotate = Vector3.zero,
                                                scale = Vector3.one,
                                                enemyAvoid = prefab.enemyAvoid,
                                                avoidSpawnEnemy = prefab.avoidSpawnEnemy,
                                                blockShape = prefab.blockShape,
                                                instanEntityAndObj = prefab.instanEntityAndObj,
                                                avoidInstanCorrupt = prefab.avoidInstanCorrupt
                                            },
                                        };
                                        newPositionData.floorPiece = floorPiece;
                                        roomData.positionData[newPos] = newPositionData;
                                    }
                                }
                            }
                        }
                    }
                    else if (prefab.placePositions.Contains(PlacePosition.RandomInRoom))
                    {
                        // There are at most target + 3 tries, so some picks may land on taken
                        // cells and fewer than target pieces may be placed. RandomInRoom pieces
                        // claim only their anchor cell, whatever their size.
                        var target = prefab.target > 0 ? prefab.target : 1;
                        // The try counter and the success count are separate, so the loop ends
                        // after the tries run out or once the target is reached, whichever comes
                        // first.
                        int i = target + 3;
                        var result = 0;
                        while (i > 0)
                        {
                            i--;
                            if (result >= target)
                                break;
                            // The cell is drawn from the shared generator on the ground layer.
                            var position = new Vector3(uRandom.Next(0, width - 1), uRandom.Next(0, lenght - 1), 0);
                            // A cell that already has a floor uses up a try without placing
                            // anything.
                            if (roomData.positionData.ContainsKey(position) &&
                                !roomData.positionData[position].floorPiece.placed)
                            {
                                var positionData = roomData.positionData[position];
                                result++;
                                var floorPiece = new FloorPiece()
                                {
                                    pieceID = PieceID.Floor,
                                    piecePrefab = prefab.haveMorePrefabs
                                        ? prefab.prefabs[UnityEngine.Random.Range(0, prefab.prefabs.Count)]
                                        : prefab.prefab,
                                    entityPrefab = prefab.entityPrefab,
                                    placed = true,
                                    size = prefab.size,
                                    transformData = new TransformData()
                                    {
                                        offsetPosition = prefab.offsetPosition,
                                        offsetRotate = prefab.offsetRotate,
                                        randomRotate = Vector3.zero,
                                        scale = Vector3.one,
                                        enemyAvoid = prefab.enemyAvoid,
                                        avoidSpawnEnemy = prefab.avoidSpawnEnemy,
                                        blockShape = prefab.blockShape,
                                        instanEntityAndObj = prefab.instanEntityAndObj,
                                        avoidInstanCorrupt = prefab.avoidInstanCorrupt
                                    },
                                };
                                // Only the anchor cell is written, so a larger RandomInRoom piece
                                // does not block neighbouring floor cells.
                                positionData.floorPiece = floorPiece;
                                roomData.positionData[position] = positionData;
                            }
                        }
                    }
                    else
                    {
                        // Only prefabs without a special place position join the fill table. If
                        // none do, the fill roll has nothing to draw from.
                        chanceTable.AddRange(prefab.chance, list.IndexOf(prefab));
                    }
                }
            }

            // Cells are filled in row order. A large prefab placed at an early cell blocks later
            // cells through its footprint.
            foreach (var position in listHavePlacePositions)
            {
                // The prefab is rolled before the placed check, so skipped cells still use up
                // rolls.
                var piecePrefabData = list[chanceTable.Roll(uRandom)];
                // The variant is chosen with UnityEngine.Random before the fit checks, and is
                // replaced if a reroll happens.
                var pieceToSpawn = piecePrefabData.haveMorePrefabs
                    ? piecePrefabData.prefabs[UnityEngine.Random.Range(0, piecePrefabData.prefabs.Count)]
                    : piecePrefabData.prefab;
                if (roomData.positionData.ContainsKey(position))
                {
                    if (roomData.positionData[position].floorPiece.placed)
                        continue;

                    if (roomData.positionData[position].floorPiece.placed)
                        continue;

                    var canFixedSize = true;
                    // A prefab of size zero skips every fit check and is written as a plain single
                    // cell.
                    if (piecePrefabData.size != Vector3Int.zero)
                    {
                        for (var x = 0; x < piecePrefabData.size.x; x++)
                        {
                            if (!canFixedSize)
                                break;
                            for (var y = 0; y < piecePrefabData.size.y; y++)
                            {
                                // Cells outside the room keys count as taken.
                                var checkPos = new Vector3(position.x + x, position.y + y, position.z);
                                if (!roomData.positionData.ContainsKey(checkPos) ||
                                    roomData.positionData[checkPos].floorPiece.placed)
                                {
                                    canFixedSize = false;
                                    break;
                                }
                            }
                        }

                        // Counts the rerolls for this cell, and caps them through the check below.
                        var i = 0;
                        // The prefab is rerolled until it fits the room and its cells are free.
                        // After 100 tries, or right away when cells are taken, the first list
                        // entry that fits the bounds and has free cells is used.
                        while (position.x + piecePrefabData.size.x > width ||
                               position.y + piecePrefabData.size.y > lenght
                               || !canFixedSize || !IsFloorAreaFree(roomData, position, piecePrefabData.size))
                        {
                            // A reroll takes a new entry and a new variant. The fit conditions are
                            // then tested again by the loop.
                            piecePrefabData = list[chanceTable.Roll(uRandom)];
                            pieceToSpawn = piecePrefabData.haveMorePrefabs
                                ? piecePrefabData.prefabs[UnityEngine.Random.Range(0, piecePrefabData.prefabs.Count)]
                                : piecePrefabData.prefab;
                            // sure that have prefab size that not out of width and lenght after removed;
                            i++;
                            // When cells are taken from the start, the fallback runs on the first
                            // reroll, without waiting for 100 tries.
                            if (i > 100 || !canFixedSize)
                            {
                                canFixedSize = false;
                                // The fallback scans the whole list in order, including entries
                                // the fill table leaves out. An entry of size zero passes these
                                // checks, because its loops check no cells.
                                for (var j = 0; j < list.Count; j++)
                                {
                                    if (position.x + list[j].size.x <= width &&
                                        position.y + list[j].size.y <= lenght &&
                                        IsFloorAreaFree(roomData, position, list[j].size))
                                    {
                                        piecePrefabData = list[j];
                                        // The fallback uses the entry's single prefab field, not a
                                        // variant from its prefabs list.
                                        pieceToSpawn = piecePrefabData.prefab;
                                        canFixedSize = true;
                                        break;
                                    }
                                }

                                // The loop ends after the fallback whether or not a fit was found.
                                // canFixedSize then tells the code below whether to place.
                                break;
                            }
                        }

                        // When no entry fits, the cell stays empty and the next cell is tried.
                        if (!canFixedSize)
                            continue;

                        // The prefab's footprint is marked placed with no prefab, so later cells
                        // skip it. The anchor is then overwritten with the real prefab below.
                        for (var x = 0; x < piecePrefabData.size.x; x++)
                        {
                            for (var y = 0; y < piecePrefabData.size.y; y++)
                            {
                                var checkPos = new Vector3(position.x + x, position.y + y, position.z);
                                // Every footprint key exists here, because the loop ends only with
                                // a fit that passed IsFloorAreaFree. The indexer therefore finds
                                // each cell.
                                var tempPositionData = roomData.positionData[checkPos];
                                var floorPiece = new FloorPiece()
                                {
                                    pieceID = PieceID.Floor,
                                    piecePrefab = null,
                                    placed = true,
                                    size = piecePrefabData.size,
                                    transformData = new TransformData()
                                    {
                                        offsetPosition = piecePrefabData.offsetPosition,
                                        offsetRotate = piecePrefabData.offsetRotate,
                                        randomRotate = Vector3.zero,
                                        scale = Vector3.one,
                                        enemyAvoid = piecePrefabData.enemyAvoid,
                                        avoidSpawnEnemy = piecePrefabData.avoidSpawnEnemy,
                                        blockShape = piecePrefabData.blockShape,
                                        instanEntityAndObj = piecePrefabData.instanEntityAndObj,
                                        avoidInstanCorrupt = piecePrefabData.avoidInstanCorrupt
                                    },
                                };
                                tempPositionData.floorPiece = floorPiece;

                                roomData.positionData[checkPos] = tempPositionData;
                            }
                        }
                    }

                    // A prefab with size zero skips the footprint block and is placed as a single
                    // cell.
                    if (!canFixedSize)
                        continue;

                    // The anchor is read again after the footprint pass, so it starts from the
                    // placed marker just written and then gets the real prefab.
                    var positionData = roomData.positionData[position];
                    var floorPiecee = new FloorPiece()
                    {
                        pieceID = PieceID.Floor,
                        piecePrefab = pieceToSpawn,
                        entityPrefab = piecePrefabData.entityPrefab,
                        placed = true,
                        size = piecePrefabData.size,
                        transformData = new TransformData()
                        {
                            offsetPosition = piecePrefabData.offsetPosition,
                            offsetRotate = piecePrefabData.offsetRotate,
                            randomRotate = Vector3.zero,
                            scale = Vector3.one,
                            enemyAvoid = piecePrefabData.enemyAvoid,
                            avoidSpawnEnemy = piecePrefabData.avoidSpawnEnemy,
                            blockShape = piecePrefabData.blockShape,
                            instanEntityAndObj = piecePrefabData.instanEntityAndObj,
                            avoidInstanCorrupt = piecePrefabData.avoidInstanCorrupt
                        },
                    };
                    // The anchor keeps the prefab, the entity prefab and the flags, so the spawn
                    // pass creates its object and entity.
                    positionData.floorPiece = floorPiecee;

                    roomData.positionData[position] = positionData;
                }
            }
        }

        /// <summary>
        /// Returns true only when every cell of the footprint exists on the same layer and holds no
        /// floor. A size with zero on x or y checks no cells and returns true.
        /// </summary>
        private static bool IsFloorAreaFree(RoomData roomData, Vector3 position, Vector3Int size)
        {
            for (var x = 0; x < size.x; x++)
            {
                for (var y = 0; y < size.y; y++)
                {
                    var checkPos = new Vector3(position.x + x, position.y + y, position.z);
                    // For example, at (8, 0, 0) a size of (3, 1) checks (8, 0), (9, 0) and (10,
                    // 0). In a room 10 wide, (10, 0, 0) is not a ground key made by
                    // InitRoomPositionData only when length... rather, any missing key returns
                    // false right away.
                    if (!roomData.positionData.ContainsKey(checkPos) ||
                        roomData.positionData[checkPos].floorPiece.placed)
                        return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Pit walls go on the rings below the floor. k runs from 0 to -deep + 1, and subtracting 1
        /// gives z = -1 to -deep, matching the keys made in InitRoomPositionData.
        /// </summary>
        private void GenerateDeepPositionData(MapPiecesData mapPiecesData, int dataSetID, PieceID deepID, int width,
            int lenght, int deep,
            RoomData roomData, URandom uRandom)
        {
            // Maps each pit-wall cell to the side it faces.
            var positionEdgePick = new Dictionary<Vector3, PlacePosition>();
            for (var i = 0; i <= width; i++)
            {
                for (var j = 0; j <= lenght; j++)
                {
                    for (var k = 0; k > -deep; k--)
                    {
                        if (
                            (i == 0 &&
                             deepID == PieceID.DeepWall_Up ||

                             (i == width &&
                              deepID == PieceID.DeepWall_Down ||

                              (j == 0 &&
                               deepID == PieceID.DeepWall_Left ||

                               (j == lenght &&
                                deepID == PieceID.DeepWall_Right))))
                        )
                        {
                            // The key is shifted down by one layer. For example, k = 0 gives z =
                            // -1 and k = -2 gives z = -3.
                            var position = new Vector3(i, j, k - 1);
                            var favorPlace = PlacePosition.Ignore;
                            var canAdd = true;
                            // The corner split matches the walls above, so each corner of a pit
                            // ring gets one piece.
                            if (i == 0 && j != lenght &&
                                deepID == PieceID.DeepWall_Up)
                            {
                                favorPlace = PlacePosition.Up;
                            }
                            else if (i == width && j != 0 && deepID == PieceID.DeepWall_Down)
                            {
                                favorPlace = PlacePosition.Down;
                            }
                            else if (j == 0 && i != 0 &&
                                     deepID == PieceID.DeepWall_Left)
                            {
                                favorPlace = PlacePosition.Left;
                            }
                            else if (j == lenght && i != width && deepID == PieceID.DeepWall_Right)
                            {
                                favorPlace = PlacePosition.Right;
                            }
                            else
                            {
                                canAdd = false;
                            }

                            // Cells outside this wall's edge, or taken by a neighbouring side's
                            // corner, are skipped.
                            if (!canAdd) continue;

                            positionEdgePick.Add(position, favorPlace);
                        }
                    }
                }
            }

            // Built once for this pit side, then rolled for each cell.
            var chanceTable = new ChanceTable<int>();
            var list = mapPiecesData.GetPieceDataByID(deepID).GetPiecePrefabDataSet(dataSetID).piecesPrefabData;
            foreach (var prefab in list)
            {
                if (prefab.haveMorePrefabs ? prefab.prefabs != null && prefab.prefabs.Count != 0 : prefab.prefab != null)
                {
                    chanceTable.AddRange(prefab.chance, list.IndexOf(prefab));
                }
            }

            foreach (var position in positionEdgePick.Keys)
            {
                // Each pit cell rolls from the shared generator, so the pit size shifts every
                // later roll.
                var randomPieceI = chanceTable.Roll(uRandom);
                var piecePrefabData = list[randomPieceI];


                // The single prefab field is used even for entries that list variants.
                GameObject piecePrefab = piecePrefabData.prefab;

                // The keys exist when the same depth was used in InitRoomPositionData, which
                // GeneratePiecesPositionData passes through.
                if (roomData.positionData.ContainsKey(position))
                {
                    var positionData = roomData.positionData[position];
                    // Pit pieces are stored as minor pieces, so they can share a cell with other
                    // minor pieces and never block major placement.
                    positionData.minorPieces.Add(new MinorPiece()
                    {
                        piecePrefab = piecePrefab,
                        transformData = new TransformData()
                        {
                            offsetPosition = piecePrefabData.offsetPosition,
                            offsetRotate = piecePrefabData.offsetRotate,
                            randomRotate = Vector3.zero,
                            scale = Vector3.one,
                            enemyAvoid = piecePrefabData.enemyAvoid,
                            avoidSpawnEnemy = piecePrefabData.avoidSpawnEnemy,
                            blockShape = piecePrefabData.blockShape
                        },
                        side = positionEdgePick[position],
                        pieceID = deepID,
                        useInstanceMaterial = false
                    });
                    // minorPieces is a list, so the piece was already added. The write-back keeps
                    // the stored copy matching the changed local.
                    roomData.positionData[position] = positionData;
                }
            }
        }

        /// <summary>
        /// Decor works on three position sets. Wall-face cells go to positionEdgePick. Ground cells
        /// away from walls go to listPositionRandomInRoom. Their 4 x 4 sub-points, in unscaled
        /// units, go to listPositionHavePlacedInRoom.
        /// </summary>
        private void GenerateDecorPositionData(GameObject key, MapPiecesData mapPiecesData, int dataSetID, int width,
            int lenght,
            RoomData roomData, URandom uRandom, int tileSize, int numberHeightWallUp = 0,
            int numberHeightWallDown = 0,
            int numberHeightWallLeft = 0,
            int numberHeightWallRight = 0)
        {
            var positionEdgePick = new Dictionary<Vector3, PlacePosition>();
            var listPositionRandomInRoom = new List<Vector3>();
            var listPositionHavePlacedInRoom = new List<Vector3>();
            // Decor height is the tallest wall. A room with no walls gets no edge decor and no
            // height-limited placements.
            var height =
                Mathf.Max(numberHeightWallUp, numberHeightWallDown, numberHeightWallLeft, numberHeightWallRight);

            // Checks only that a multi-cell decor piece stays within the room and the wall height.
            // It does not check for other pieces in those cells.
            bool CanAddPositionData(PieceDecorPrefabData prefabData, Vector3 position)
            {
                // Pieces of size one always fit. Larger pieces must stay inside the width, the
                // length and the wall height. Note that length is compared with > while width and
                // height use >=.
                if (prefabData.pieceDecorData.size != Vector3Int.one)
                {
                    var posOutSize = prefabData.pieceDecorData.size;
                    for (var x = 0; x < posOutSize.x; x++)
                    {
                        for (var y = 0; y < posOutSize.y; y++)
                        {
                            for (var z = 0; z < posOutSize.z; z++)
                            {
                                if (position.x + x >= width
                                    || position.y + y > lenght
                                    || position.z + z >= height)
                                {
                                    return false;
                                }
                            }
                        }
                    }
                }

                return true;
            }

            // Handles one decor entry over a given list of positions. The entry's generate type
            // decides whether positions are filtered, picked randomly, or used as raw points.
            void AddPositionData(
                List<Vector3> list,
                ChanceTable<int> chanceTable,
                PieceDecorPrefabData pieceDecorPrefabData
            )
            {
                // For example, a range of (-2, 10) with a wall height of 3 is clamped to (0, 3).
                var heightRangeClamp = new Vector2Int((pieceDecorPrefabData.heightRangeCondition.x < 0) ? 0 : pieceDecorPrefabData.heightRangeCondition.x, (pieceDecorPrefabData.heightRangeCondition.y > height) ? height : pieceDecorPrefabData.heightRangeCondition.y);
                // Time mode tries every position in the list. ResultPosition picks a random count
                // from the valid ones. FreeRandom picks from raw points without checks.
                if (pieceDecorPrefabData.decorGenerateType == DecorGenerateType.Time)
                {
                    // In the shown calls, Time mode receives only positionEdgePick keys, so the
                    // direct indexer lookups on that dictionary find their entries.
                    foreach (var position in list)
                    {
                        if (roomData.positionData.ContainsKey(position))
                        {
                            // The height limit applies to each candidate's k. Ground-level cells
                            // have k = 0.
                            if (position.z < heightRangeClamp.x || position.z > heightRangeClamp.y)
                            {
                                continue;
                            }

                            // A cell that fails the size check is skipped, but the next cell is
                            // still tried.
                            if (!CanAddPositionData(pieceDecorPrefabData, position)) continue;
                            // Unless generateLastIndexPosition is set, the corner cell at the end
                            // of each wall run is skipped. The same corner is also the start of
                            // the neighbouring wall.
                            if ((position.x == width && position.y == lenght
                                 && positionEdgePick[position] == PlacePosition.Down ||
                                 position.x == 0
                                 && position.y == lenght &&
                                 positionEdgePick[position] == PlacePosition.Right
                                 || position.x == 0 && position.y == 0
                                 && positionEdgePick[position] == PlacePosition.Up
                                 || position.x == width && position.y == 0
                                 && positionEdgePick[position] == PlacePosition.Left)
                                && !pieceDecorPrefabData.generateLastIndexPosition)
                                continue;


                            // Cells without an edge side pass this test, while edge cells need the
                            // decor to allow their side.
                            if (!positionEdgePick.ContainsKey(position) ||
                                pieceDecorPrefabData.placePositions.Contains(positionEdgePick[position]))
                            {
                                // A major piece set to pick accepts only decor whose option type
                                // it lists.
                                if (!roomData.positionData[position].majorPiece.decorPlaceOptionType
                                        .Contains(pieceDecorPrefabData.decorPlaceOptionType) &&
                                    roomData.positionData[position].majorPiece.placeOption ==
                                    PlaceOption.pick)
                                    continue;
                                // Separate rolls choose the prefab and its useInstanceMaterial
                                // flag, so the two can come from different entries.
                                var pieceToSpawn = pieceDecorPrefabData.prefabs[chanceTable.Roll(uRandom)].prefab;
                                // The cell is copied out, so the added piece reaches the
                                // dictionary only through the write-back below.
                                var positionData = roomData.positionData[position];

                                // A noMinor major piece refuses all decor, even after a prefab has
                                // been rolled for it.
                                if (positionData.majorPiece.placeOption == PlaceOption.noMinor)
                                {
                                    continue;
                                }

                                // A corner cell is kept below its wall's height. Above that height
                                // it is skipped unless generateLastIndexPosition is set.
                                if ((!(position.x == 0 && position.y == 0 &&
                                       positionEdgePick[position] == PlacePosition.Up &&
                                       position.z >= numberHeightWallUp)
                                     && !(position.x == width && position.y == lenght &&
                                          positionEdgePick[position] == PlacePosition.Down &&
                                          position.z >= numberHeightWallDown)
                                     && !(position.x == width && position.y == 0 &&
                                          positionEdgePick[position] == PlacePosition.Left &&
                                          position.z >= numberHeightWallLeft)
                                     && !(position.x == 0 && position.y == lenght &&
                                          positionEdgePick[position] == PlacePosition.Right &&
                                          position.z >= numberHeightWallRight))
                                    || pieceDecorPrefabData.generateLastIndexPosition)
                                {
                                    // Each accepted cell gets one piece, and several entries can
                                    // add pieces to the same cell.
                                    positionData.minorPieces.Add(new MinorPiece()
                                    {
                                        transformData = new TransformData()
                                        {
                                            offsetPosition = pieceDecorPrefabData.pieceDecorData.offsetPosition,
                                            offsetRotate = pieceDecorPrefabData.pieceDecorData.offsetRotate,
                                            randomRotate = pieceDecorPrefabData.pieceDecorData.randomRotate,
                                            scale = pieceDecorPrefabData.pieceDecorData.scale,
                                            size = pieceDecorPrefabData.pieceDecorData.size,
                                            enemyAvoid = pieceDecorPrefabData.pieceDecorData.enemyAvoid,
                                            avoidSpawnEnemy = pieceDecorPrefabData.pieceDecorData.avoidSpawnEnemy,
                                            blockShape = pieceDecorPrefabData.pieceDecorData.blockShape
                                        },
                                        pieceID = PieceID.Decor,
                                        piecePrefab = pieceToSpawn,
                                        side = positionEdgePick[position],
                                        decorPlaceOption = pieceDecorPrefabData.decorPlaceOption,
                                        useInstanceMaterial = pieceDecorPrefabData
                                            .prefabs[chanceTable
                                                .Roll(uRandom)]
                                            .useInstanceMaterial
                                    });
                                    // The write-back stores the copy that now holds the new minor
                                    // piece.
                                    roomData.positionData[position] = positionData;
                                }
                            }
                        }
                    }
                }
                else if (pieceDecorPrefabData.decorGenerateType == DecorGenerateType.ResultPosition)
                {
                    // Valid cells are gathered first, and the random count is then picked from
                    // them.
                    var listPositionCanAdd = new List<Vector3>();
                    // Inside lists reach this mode as well, so each edge lookup here is guarded
                    // with ContainsKey.
                    foreach (var position in list)
                    {
                        if (roomData.positionData.ContainsKey(position))
                        {
                            // Reset for each cell, so one blocked cell does not stop the others.
                            var canAdd = true;
                            if (position.z < heightRangeClamp.x || position.z > heightRangeClamp.y)
                            {
                                continue;
                            }
                            if (!CanAddPositionData(pieceDecorPrefabData, position)) continue;
                            // The corner rule is the same as in Time mode. It applies only to
                            // cells that are edge candidates.
                            if (positionEdgePick.ContainsKey(position) && (position.x == width && position.y == lenght
                                 && positionEdgePick[position] == PlacePosition.Down ||
                                 position.x == 0
                                 && position.y == lenght &&
                                 positionEdgePick[position] == PlacePosition.Right
                                 || position.x == 0 && position.y == 0
                                 && positionEdgePick[position] == PlacePosition.Up
                                 || position.x == width && position.y == 0
                                 && positionEdgePick[position] == PlacePosition.Left)
                                && !pieceDecorPrefabData.generateLastIndexPosition)
                                continue;
                            // An edge cell needs the decor to allow its side. Inside cells pass
                            // without a side.
                            if (positionEdgePick.ContainsKey(position) &&
                                !pieceDecorPrefabData.placePositions.Contains(positionEdgePick[position]))
                                continue;

                            // A cell is kept when its major piece lists this decor's option type
                            // or does not use pick.
                            if (roomData.positionData[position].majorPiece.decorPlaceOptionType
                                    .Contains(pieceDecorPrefabData.decorPlaceOptionType) ||
                                roomData.positionData[position].majorPiece.placeOption !=
                                PlaceOption.pick)
                            {
                                // A cell holding an Exclusive minor piece takes no more decor.
                                foreach (var minorPiece in roomData.positionData[position].minorPieces)
                                {
                                    if (minorPiece.decorPlaceOption == DecorPlaceOption.Exclusive)
                                    {
                                        canAdd = false;
                                        break;
                                    }
                                }

                                if (!canAdd) continue;

                                // Only cells with no Exclusive minor piece make it into the pick
                                // pool.
                                listPositionCanAdd.Add(position);
                            }
                        }
                    }

                    // Random.Range on ints excludes the upper bound, so number (2, 5) picks 2 to 4
                    // positions. Equal bounds pick exactly that number.
                    var numberToPick = Random.Range(pieceDecorPrefabData.number.x,
                        pieceDecorPrefabData.number.y);
                    // The random count is drawn with UnityEngine.Random, while the cells
                    // themselves are chosen with the shared generator.
                    var pickedPosition = listPositionCanAdd.Pick(numberToPick, uRandom);

                    // Every picked cell is in the pool, so its key exists in the grid.
                    foreach (var position in pickedPosition)
                    {
                        // The prefab is rolled with the shared generator for each picked cell.
                        var pieceToSpawn = pieceDecorPrefabData.prefabs[chanceTable.Roll(uRandom)].prefab;
                        var positionData = roomData.positionData[position];
                        // The noMinor check is repeated here, but the cell already passed the
                        // option test when it joined the pool.
                        if (positionData.majorPiece.placeOption != PlaceOption.noMinor)
                        {
                            positionData.minorPieces.Add(new MinorPiece()
                            {
                                transformData = new TransformData()
                                {
                                    offsetPosition = pieceDecorPrefabData.pieceDecorData.offsetPosition,
                                    offsetRotate = pieceDecorPrefabData.pieceDecorData.offsetRotate,
                                    randomRotate = pieceDecorPrefabData.pieceDecorData.randomRotate,
                                    scale = pieceDecorPrefabData.pieceDecorData.scale,
                                    size = pieceDecorPrefabData.pieceDecorData.size,
                                    enemyAvoid = pieceDecorPrefabData.pieceDecorData.enemyAvoid,
                                    avoidSpawnEnemy = pieceDecorPrefabData.pieceDecorData.avoidSpawnEnemy,
                                    blockShape = pieceDecorPrefabData.pieceDecorData.blockShape
                                },
                                pieceID = PieceID.Decor,
                                piecePrefab = pieceToSpawn,
                                side = positionEdgePick.ContainsKey(position)
                                    ? positionEdgePick[position]
                                    : PlacePosition.Ignore,
                                decorPlaceOption = pieceDecorPrefabData.decorPlaceOption,
                                useInstanceMaterial = pieceDecorPrefabData
                                    .prefabs[chanceTable
                                        .Roll(uRandom)]
                                    .useInstanceMaterial
                            });
                            // The write-back stores the changed copy holding the new piece.
                            roomData.positionData[position] = positionData;
                        }
                    }
                }
                else if (pieceDecorPrefabData.decorGenerateType == DecorGenerateType.FreeRandom)
                {
                    // The count comes from UnityEngine.Random. For example, number (3, 6) places 3
                    // to 5 pieces.
                    var numberToPick = Random.Range(pieceDecorPrefabData.number.x,
                        pieceDecorPrefabData.number.y);
                    // Points are taken straight from the list, so duplicates in the list can be
                    // picked more than once.
                    var pickedPosition = list.Pick(numberToPick, uRandom);

                    foreach (var position in pickedPosition)
                    {
                        // A prefab is rolled even for a point whose size check fails below.
                        var pieceToSpawn = pieceDecorPrefabData.prefabs[chanceTable.Roll(uRandom)].prefab;

                        // FreeRandom decor goes in its own dictionary, keyed by unscaled points.
                        // The first piece at a point creates the entry and skips the size check.
                        // Later pieces at that point need CanAddPositionData.
                        if (roomData.decorRandomInsideRoomPositionData.ContainsKey(position))
                        {
                            // Only a second or later piece at a point is held to the room bounds.
                            if (CanAddPositionData(pieceDecorPrefabData, position))
                            {
                                var positionData = roomData.decorRandomInsideRoomPositionData[position];
                                positionData.minorPieces.Add(new MinorPiece()
                                {
                                    transformData = new TransformData()
                                    {
                                        offsetPosition = pieceDecorPrefabData.pieceDecorData.offsetPosition,
                                        offsetRotate = pieceDecorPrefabData.pieceDecorData.offsetRotate,
                                        randomRotate = pieceDecorPrefabData.pieceDecorData.randomRotate,
                                        scale = pieceDecorPrefabData.pieceDecorData.scale,
                                        size = pieceDecorPrefabData.pieceDecorData.size,
                                        enemyAvoid = pieceDecorPrefabData.pieceDecorData.enemyAvoid,
                                        avoidSpawnEnemy = pieceDecorPrefabData.pieceDecorData.avoidSpawnEnemy,
                                        blockShape = pieceDecorPrefabData.pieceDecorData.blockShape
                                    },
                                    pieceID = PieceID.Decor,
                                    piecePrefab = pieceToSpawn,
                                    side = PlacePosition.Ignore,
                                    decorPlaceOption = pieceDecorPrefabData.decorPlaceOption,
                                    useInstanceMaterial = pieceDecorPrefabData
                                        .prefabs[chanceTable
                                            .Roll(uRandom)]
                                        .useInstanceMaterial
                                });
                                // The changed copy is written back to the separate decor
                                // dictionary, not to the grid.
                                roomData.decorRandomInsideRoomPositionData[position] = positionData;
                            }
                        }
                        else
                        {
                            // New entries hold only minor pieces. They have no major or floor
                            // data, and the grid pruning does not touch them.
                            roomData.decorRandomInsideRoomPositionData.Add(position,
                                new PositionData()
                                {
                                    minorPieces = new List<MinorPiece>()
                                });
                            // The first piece is added through the indexer to the entry just
                            // stored.
                            roomData.decorRandomInsideRoomPositionData[position].minorPieces.Add(new MinorPiece()
                            {
                                transformData = new TransformData()
                                {
                                    offsetPosition = pieceDecorPrefabData.pieceDecorData.offsetPosition,
                                    offsetRotate = pieceDecorPrefabData.pieceDecorData.offsetRotate,
                                    randomRotate = pieceDecorPrefabData.pieceDecorData.randomRotate,
                                    scale = pieceDecorPrefabData.pieceDecorData.scale,
                                    size = pieceDecorPrefabData.pieceDecorData.size,
                                    enemyAvoid = pieceDecorPrefabData.pieceDecorData.enemyAvoid,
                                    avoidSpawnEnemy = pieceDecorPrefabData.pieceDecorData.avoidSpawnEnemy,
                                    blockShape = pieceDecorPrefabData.pieceDecorData.blockShape
                                },
                                pieceID = PieceID.Decor,
                                piecePrefab = pieceToSpawn,
                                side = PlacePosition.Ignore,
                                decorPlaceOption = pieceDecorPrefabData.decorPlaceOption,
                                useInstanceMaterial = pieceDecorPrefabData
                                    .prefabs[chanceTable
                                        .Roll(uRandom)]
                                    .useInstanceMaterial
                            });
                        }
                    }
                }
            }


            // The loop collects edge candidates and inside candidates in one pass over the top
            // layers of the grid.
            for (var i = 0; i <= width; i++)
            {
                for (var j = 0; j <= lenght; j++)
                {
                    // Inside cells are collected within this height loop. A room whose walls all
                    // have height 0 therefore gets no inside candidates at all.
                    for (var k = 0; k < height; k++)
                    {
                        // Cells on a wall face within that wall's height become edge candidates.
                        // Every other ground cell, including cells on edges without walls, becomes
                        // an inside candidate.
                        var position = new Vector3(i, j, k);
                        // Edge rules match the window pass. Each side accepts k values below its
                        // own wall height.
                        if (
                            (i == 0 && numberHeightWallUp > 0 &&
                             k < numberHeightWallUp || (i == width && numberHeightWallDown > 0 &&
                                                        k < numberHeightWallDown || (j == 0 &&
                                                                                     numberHeightWallLeft > 0 && k <
                                                                                     numberHeightWallLeft || (j ==
                                                                                                              lenght &&
                                                                                                              numberHeightWallRight >
                                                                                                              0 && k <
                                                                                                              numberHeightWallRight))))
                        )
                        {
                            var canAdd = true;
                            var favorPlace = PlacePosition.Ignore;
                            // Corner sides split as in the window pass: (0, length) becomes Right
                            // and (width, 0) becomes Left.
                            if (i == 0 && j != lenght &&
                                numberHeightWallUp > 0)
                            {
                                favorPlace = PlacePosition.Up;
                            }
                            else if (i == width && j != 0 && numberHeightWallDown > 0)
                            {
                                favorPlace = PlacePosition.Down;
                            }
                            else if (j == 0 && numberHeightWallLeft > 0)
                            {
                                favorPlace = PlacePosition.Left;
                            }
                            else if (j == lenght && numberHeightWallRight > 0)
                            {
                                favorPlace = PlacePosition.Right;
                            }
                            else
                            {
                                canAdd = false;
                            }

                            // Rejected edge cells are not added to the inside lists either,
                            // because the else branch below does not run for them.
                            if (canAdd)
                            {
                                positionEdgePick.Add(position, favorPlace);
                            }
                        }
                        else if (k == 0)
                        {
                            // Only k = 0 cells become inside candidates, so inside decor is always
                            // on the ground layer.
                            listPositionRandomInRoom.Add(position);
                            // Each inside cell adds 4 x 4 points, one unit apart. Neighbouring
                            // cells overlap, so the same point can appear more than once and be
                            // picked more than once.
                            for (var x = 0; x < 4; x++)
                            {
                                // left <=> right
                                for (var y = 0; y < 4; y++)
                                {
                                    // For example, cell (3, 5, 0) adds points from (3, 5, 0) to
                                    // (6, 8, 0). When spawned, these become local x 3 to 6 and z 5
                                    // to 8, without tile scaling.
                                    var newPos = new Vector3(position.x + x, position.y + y, 0);
                                    listPositionHavePlacedInRoom.Add(newPos);
                                }
                            }
                        }
                    }
                }
            }

            // The piece data must contain a Decor entry, which GeneratePiecesPositionData checks
            // before calling.
            var pieceData = mapPiecesData.GetPieceDataByID(PieceID.Decor);

            // Decor uses its own set lookup, because its prefab data has a different shape from
            // the other pieces.
            var listPieceDecorPrefabData = pieceData.GetPieceDecorPrefabDataSet(dataSetID).piecesDecorPrefabData;


            // Entries are processed in list order. An Exclusive piece placed by an earlier entry
            // can block later entries from the same cells.
            foreach (var pieceDecorPrefabData in listPieceDecorPrefabData)
            {
                // NoPlace entries are skipped before their chance table is built.
                if (pieceDecorPrefabData.decorPlacePosition == DecorPlacePosition.NoPlace)
                {
                    continue;
                }
                var list = pieceDecorPrefabData.prefabs;
                // Each entry has its own table, over that entry's prefab list.
                var chanceTable = new ChanceTable<int>();
                foreach (var prefab in list)
                {
                    if (prefab.prefab != null)
                    {
                        // Entries with no prefab are left out, so they cannot be rolled.
                        chanceTable.AddRange(prefab.chance, pieceDecorPrefabData.prefabs.IndexOf(prefab));
                    }
                }


                // Edge decor uses every edge candidate, whatever the generate type.
                if (pieceDecorPrefabData.decorPlacePosition == DecorPlacePosition.EdgesSide)
                {
                    AddPositionData(positionEdgePick.Keys.ToList(), chanceTable, pieceDecorPrefabData);
                }
                else if (pieceDecorPrefabData.decorPlacePosition == DecorPlacePosition.Inside)
                {
                    // Inside ResultPosition decor picks from whole ground cells.
                    if (pieceDecorPrefabData.decorGenerateType == DecorGenerateType.ResultPosition)
                    {
                        AddPositionData(listPositionRandomInRoom, chanceTable, pieceDecorPrefabData);
                    }
                    else if (pieceDecorPrefabData.decorGenerateType == DecorGenerateType.FreeRandom)
                    {
                        // Inside FreeRandom decor uses the finer sub-points and goes to the
                        // separate decor dictionary.
                        AddPositionData(listPositionHavePlacedInRoom, chanceTable,
                            pieceDecorPrefabData);
                    }
                    else if (pieceDecorPrefabData.decorGenerateType == DecorGenerateType.InCenter)
                    {
                        // InCenter decor is placed only when its inside positions include Center.
                        if (pieceDecorPrefabData.placePositionsInsideRoom.Contains(PlacePosition.Center))
                        {
                            var pieceDecorPermanentTypeData = pieceDecorPrefabData.pieceDecorPermanentTypeData;
                            // The offsets shift the target cell from the room's centre by whole
                            // tiles.
                            var offsetWidthIndex = pieceDecorPermanentTypeData.offsetWidthLenghtIndex.x;
                            var offsetLengthIndex = pieceDecorPermanentTypeData.offsetWidthLenghtIndex.y;
                            // The centre moves by the configured offset, but falls back to the
                            // plain centre if the offset would pass the far edge. Negative offsets
                            // are not clamped.
                            var centerX = width / 2 + offsetWidthIndex > width ? width / 2 : width / 2 + offsetWidthIndex;
                            var centerY = lenght / 2 + offsetLengthIndex > lenght ? lenght / 2 : lenght / 2 + offsetLengthIndex;
                            // The height is set directly, so the target can be a wall layer or a
                            // pit layer.
                            var centerHeightIndex = pieceDecorPermanentTypeData.heightIndexPosition;
                            var position = new Vector3(centerX, centerY, centerHeightIndex);
                            // A target without a key does nothing, which can happen after pruning
                            // removed an empty cell.
                            if (roomData.positionData.ContainsKey(position))
                            {
                                var canPlace = true;
                                // The cell must either list this decor's option type or not use
                                // pick.
                                if (roomData.positionData[position].majorPiece.decorPlaceOptionType
                                    .Contains(pieceDecorPrefabData.decorPlaceOptionType) ||
                                    roomData.positionData[position].majorPiece.placeOption !=
                                    PlaceOption.pick)
                                {
                                    foreach (var minorPiece in roomData.positionData[position].minorPieces)
                                    {
                                        if (minorPiece.decorPlaceOption == DecorPlaceOption.Exclusive)
                                        {
                                            canPlace = false;
                                            break;
                                        }
                                    }

                                    // Here continue moves on to the next decor entry in the outer
                                    // loop.
                                    if (!canPlace)
                                        continue;

                                    var positionData = roomData.positionData[position];
                                    // A noMinor major piece blocks the centre decor.
                                    if (positionData.majorPiece.placeOption != PlaceOption.noMinor)
                                    {
                                        // Both the prefab and the useInstanceMaterial flag are
                                        // rolled with the shared generator, in separate rolls.
                                        var pieceToSpawn = pieceDecorPrefabData
                                            .prefabs[chanceTable.Roll(uRandom)].prefab;

                                        positionData.minorPieces.Add(new MinorPiece()
                                        {
                                            transformData = new TransformData()
                                            {
                                                offsetPosition = pieceDecorPrefabData.pieceDecorData.offsetPosition,
                                                offsetRotate = pieceDecorPrefabData.pieceDecorData.offsetRotate,
                                                randomRotate = pieceDecorPrefabData.pieceDecorData.randomRotate,
                                                scale = pieceDecorPrefabData.pieceDecorData.scale,
                                                size = pieceDecorPrefabData.pieceDecorData.size,
                                                enemyAvoid = pieceDecorPrefabData.pieceDecorData.enemyAvoid,
                                                avoidSpawnEnemy = pieceDecorPrefabData.pieceDecorData.avoidSpawnEnemy,
                                                blockShape = pieceDecorPrefabData.pieceDecorData.blockShape
                                            },
                                            pieceID = PieceID.Decor,
                                            piecePrefab = pieceToSpawn,
                                            side = PlacePosition.Ignore,
                                            decorPlaceOption = pieceDecorPrefabData.decorPlaceOption,
                                            useInstanceMaterial = pieceDecorPrefabData
                                                .prefabs[chanceTable
                                                    .Roll(uRandom)]
                                                .useInstanceMaterial
                                        });
                                        // The write-back stores the copy now holding the centre
                                        // piece.
                                        roomData.positionData[position] = positionData;
                                    }
                                }
                            }
                        }
                    }
                    else if (pieceDecorPrefabData.decorGenerateType == DecorGenerateType.OutSideEachOffsetIndexType)
                    {
                        var pieceDecorIntervalWithConditionTypeData =
                            pieceDecorPrefabData.pieceDecorIntervalWithConditionTypeData;
                        // Each height in this list gets a piece for every selected grid cell.
                        var floorHeightIndexNumbers = pieceDecorIntervalWithConditionTypeData.heightIndexNumbers;
                        // A step of 0 is treated as 1 so the loops always advance.
                        var modifierStep = new Vector2Int(
                            pieceDecorIntervalWithConditionTypeData.step.x == 0
                                ? 1
                                : pieceDecorIntervalWithConditionTypeData.step.x,
                            pieceDecorIntervalWithConditionTypeData.step.y == 0
                                ? 1
                                : pieceDecorIntervalWithConditionTypeData.step.y);
                        // The start is clamped to the grid, but the block size is not, so a block
                        // can reach past the edges. Missing keys are skipped below.
                        var localStartIndex = new Vector2Int();
                        // The start index is clamped into 0 to width and 0 to length. The piece
                        // then fills a block of the given size from that start.
                        if (pieceDecorIntervalWithConditionTypeData.startIndexPosition.x < 0)
                        {
                            localStartIndex.x = 0;
                        }
                        else if (pieceDecorIntervalWithConditionTypeData.startIndexPosition.x > width)
                        {
                            localStartIndex.x = width;
                        }
                        else
                        {
                            localStartIndex.x = pieceDecorIntervalWithConditionTypeData.startIndexPosition.x;
                        }

                        if (pieceDecorIntervalWithConditionTypeData.startIndexPosition.y < 0)
                        {
                            localStartIndex.y = 0;
                        }
                        else if (pieceDecorIntervalWithConditionTypeData.startIndexPosition.y > lenght)
                        {
                            localStartIndex.y = lenght;
                        }
                        else
                        {
                            localStartIndex.y = pieceDecorIntervalWithConditionTypeData.startIndexPosition.y;
                        }

                        // One flag covers the whole grid walk, so the first Exclusive cell stops
                        // the rest of this entry.
                        var canPlace = true;
                        // Once a cell holding an Exclusive piece is met, canPlace stays false, so
                        // the rest of the grid is skipped.
                        for (var x = 0; x <= width; x += modifierStep.x)
                        {
                            // Once canPlace is false, the outer loop ends at the next column.
                            if (!canPlace)
                            {
                                break;
                            }

                            // The inner loop ends in the same way once canPlace is false.
                            for (var y = 0; y <= lenght; y += modifierStep.y)
                            {
                                if (!canPlace)
                                {
                                    break;
                                }

                                // Every configured height is tried for each selected column and
                                // row.
                                for (var k = 0; k < floorHeightIndexNumbers.Count; k++)
                                {
                                    var floorHeightIndex = floorHeightIndexNumbers[k];
                                    // x and y step from 0, not from the start index. For example,
                                    // with start x 2, size 3 and step 2, only columns 2 and 4 are
                                    // used.
                                    if (x >= localStartIndex.x && x < localStartIndex.x + pieceDecorIntervalWithConditionTypeData.size.x &&
                                        y >= localStartIndex.y && y < localStartIndex.y + pieceDecorIntervalWithConditionTypeData.size.y)
                                    {
                                        var position = new Vector3(x, y, floorHeightIndex);
                                        // Pruned or out-of-range cells are skipped.
                                        if (roomData.positionData.ContainsKey(position))
                                        {
                                            // A cell with a major prefab takes this decor only if
                                            // it lists the decor's option type. Empty cells always
                                            // accept it.
                                            if (roomData.positionData[position].majorPiece.piecePrefab != null
                                                && !roomData
                                                    .positionData[position]
                                                    .majorPiece
                                                    .decorPlaceOptionType
                                                    .Contains(pieceDecorPrefabData.decorPlaceOptionType))
                                                continue;
                                            // A noMinor major piece takes no decor, and the code
                                            // goes to the next height without touching canPlace.
                                            if (roomData.positionData[position].majorPiece.placeOption != PlaceOption.noMinor)
                                            {
                                                foreach (var minorPiece in roomData.positionData[position].minorPieces)
                                                {
                                                    if (minorPiece.decorPlaceOption == DecorPlaceOption.Exclusive)
                                                    {
                                                        canPlace = false;
                                                        break;
                                                    }
                                                }

                                                // An Exclusive cell ends this cell's work. canPlace
                                                // stays false, so the loops above stop soon after.
                                                if (!canPlace) continue;

                                            // The cell is copied out after the Exclusive check
                                            // passed.
                                            var positionData = roomData.positionData[position];
                                                if (positionData.majorPiece.placeOption != PlaceOption.noMinor)
                                                {
                                                    // Prefab rolls come from the shared generator, once
                                                    // for each accepted cell and height.
                                                    var pieceToSpawn = pieceDecorPrefabData
                                                        .prefabs[chanceTable.Roll(uRandom)].prefab;

                                                    positionData.minorPieces.Add(new MinorPiece()
                                                    {
                                                        transformData = new TransformData()
                                                        {
                                                            offsetPosition = pieceDecorPrefabData.pieceDecorData
                                                                .offsetPosition,
                                                            offsetRotate = pieceDecorPrefabData.pieceDecorData
                                                                .offsetRotate,
                                                            randomRotate = pieceDecorPrefabData.pieceDecorData
                                                                .randomRotate,
                                                            scale = pieceDecorPrefabData.pieceDecorData.scale,
                                                            size = pieceDecorPrefabData.pieceDecorData.size,
                                                            enemyAvoid = pieceDecorPrefabData.pieceDecorData
                                                                .enemyAvoid,
                                                            avoidSpawnEnemy = pieceDecorPrefabData.pieceDecorData
                                                                .avoidSpawnEnemy,
                                                            blockShape = pieceDecorPrefabData.pieceDecorData.blockShape
                                                        },
                                                        pieceID = PieceID.Decor,
                                                        piecePrefab = pieceToSpawn,
                                                        side = PlacePosition.Ignore,
                                                        decorPlaceOption = pieceDecorPrefabData.decorPlaceOption,
                                                        useInstanceMaterial = pieceDecorPrefabData
                                                            .prefabs[chanceTable
                                                                .Roll(uRandom)]
                                                            .useInstanceMaterial
                                                    });
                                                    // The write-back stores the copy with the added
                                                    // decor.
                                                    roomData.positionData[position] = positionData;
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

        /// <summary>
        /// Rooms other than the main one cast no shadows.
        /// </summary>
        private void GenerateRoomObject(Transform mapTransform)
        {
            // The indexer throws when the transform is not a room root. The caller passes keys
            // taken from the dictionary itself.
            var roomData = _roomsDataDict[mapTransform.gameObject];
            // Every room other than the main room has shadows turned off on its spawned renderers.
            var disableCastShadow = mapTransform.gameObject != _mainMapObj;
            // Grid cells and free decor points are spawned separately, each only when it has
            // entries.
            if (roomData.positionData.Count > 0)
            {
                GenerateObjectPositionData(mapTransform, roomData, disableCastShadow);
            }

            if (roomData.decorRandomInsideRoomPositionData.Count > 0)
            {
                GenerateObjectDecorRandomPositionData(mapTransform, roomData, disableCastShadow);
            }
        }

        /// <summary>
        /// Walks the pruned grid and spawns major, floor and minor pieces for each cell. It also
        /// sets avoid zones, entity copies, avoid points and the handler callback for each piece.
        /// </summary>
        private void GenerateObjectPositionData(Transform mapTransform, RoomData roomData,
            bool disableCastShadow = false)
        {
            // Cells are walked in reverse index order. ElementAt on a dictionary makes each step a
            // linear scan.
            for (var i = roomData.positionData.Count - 1; i >= 0; i--)
            {
                // The key gives the cell's grid indices, which are turned into a room-local offset
                // just below.
                var position = roomData.positionData.ElementAt(i).Key;
                var positionData = roomData.positionData.ElementAt(i).Value;
                // Grid keys map to world axes as i to x, k (height) to y, and j to z, each times
                // tileSize. For example, (2, 3, 1) with a tile size of 4 gives local (8, 4, 12).
                var offsetPosition = new Vector3(position.x * _mapConfig.tileSize,
                    position.z * _mapConfig.tileSize, position.y * _mapConfig.tileSize);
                // Only anchor cells have a prefab. Cells covered by multi-cell pieces are marked
                // placed but spawn nothing.
                if (positionData.majorPiece.placed &&
                    positionData.majorPiece.piecePrefab != null)
                {
                    #region Major Piece

                    // Pieces are grouped under a side, then a piece-ID child. Both are created on
                    // first use and reused by name.
                    var placeParent = mapTransform.Find(positionData.majorPiece.side.ToString()) != null
                        ? mapTransform.Find(positionData.majorPiece.side.ToString())
                        : new GameObject(positionData.majorPiece.side.ToString()).transform;
                    // Transform.Find without a slash looks only at direct children, so the side
                    // group is found by name under this room only.
                    placeParent.transform.SetParent(mapTransform);
                    placeParent.transform.localPosition = Vector3.zero;
                    // The ID group is looked up under the side group, so the same ID under
                    // different sides gets separate groups.
                    var pieceIDParent =
                        placeParent.Find(positionData.majorPiece.pieceID.ToString()) != null
                            ? placeParent.Find(positionData.majorPiece.pieceID.ToString())
                            : new GameObject(positionData.majorPiece.pieceID.ToString()).transform;
                    pieceIDParent.transform.SetParent(placeParent);
                    pieceIDParent.transform.localPosition = Vector3.zero;

                    // The side sets the facing: Up is -90°, Down 90°, Left 180°, and Right or no
                    // side 0°.
                    var pieceY = positionData.majorPiece.side switch
                    {
                        PlacePosition.Up => Quaternion.Euler(0, -90, 0),
                        PlacePosition.Down => Quaternion.Euler(0, 90, 0),
                        PlacePosition.Left => Quaternion.Euler(0, 180, 0),
                        PlacePosition.Right => Quaternion.identity,
                        _ => Quaternion.identity
                    };

                    // The piece is parented to its ID group, so localPosition below is in that
                    // group's space, which sits at the room's origin.
                    var obj = Instantiate(positionData.majorPiece.piecePrefab, pieceIDParent);
                    obj.transform.localPosition = offsetPosition + positionData.majorPiece.transformData
                        .offsetPosition;
                    // Shadows are turned off on every MeshRenderer in the piece, including child
                    // renderers.
                    if (disableCastShadow)
                    {
                        var meshRenderers = obj.GetComponentsInChildren<MeshRenderer>();
                        if (meshRenderers.Length != 0)
                            foreach (var meshRenderer in meshRenderers)
                            {
                                meshRenderer.shadowCastingMode = ShadowCastingMode.Off;
                            }
                    }

                    // The random limits come from the piece's transform data. The placement passes
                    // set this to zero for doors, windows and walls.
                    var randomRotate = positionData.majorPiece.transformData.randomRotate;

                    // The random tilt is drawn per axis from 0 to that axis's limit. It and
                    // offsetRotate are combined with the side facing, not used in its place.
                    pieceY = randomRotate != Vector3.zero
                        ? pieceY * Quaternion.Euler(Random.Range(0, randomRotate.x),
                            Random.Range(0, randomRotate.y), Random.Range(0, randomRotate.z))
                        : pieceY;
                    // The offset is applied after the random tilt, so it rotates in the tilted
                    // frame.
                    var offset = positionData.majorPiece.transformData.offsetRotate;
                    pieceY = offset != Vector3.zero
                        ? pieceY * Quaternion.Euler(offset.x, offset.y, offset.z)
                        : pieceY;
                    // A world rotation is set rather than a local one, so the parent's rotation
                    // does not affect the piece.
                    obj.transform.rotation = pieceY;

                    // posGizmo is the piece's position in the map root's space, adding the room's
                    // local offset to the piece's room-local position.
                    var posGizmo = obj.transform.localPosition + mapTransform.localPosition;
                    // The name records grid key, piece ID, prefab name and position, which makes
                    // pieces easy to find in the hierarchy.
                    obj.transform.name = "(" + position.x + "," + position.y + "," + position.z + ") " +
                                         positionData.majorPiece.pieceID + " " +
                                         positionData.majorPiece.piecePrefab.name + " " + posGizmo;

                    if (positionData.majorPiece.transformData.enemyAvoid ||
                        positionData.majorPiece.transformData.avoidSpawnEnemy)
                    {
                        // The avoid box swaps the size's y and z to match world axes and adds one
                        // tile of height. For example, size (1, 1, 2) with a tile size of 4 gives
                        // (4, 12, 4). The box is centred on x and z from the piece's corner.
                        var size = new Vector3(
                            positionData.majorPiece.transformData.size.x * _mapConfig.tileSize,
                            positionData.majorPiece.transformData.size.z * _mapConfig.tileSize + _mapConfig.tileSize,
                            positionData.majorPiece.transformData.size.y * _mapConfig.tileSize);
                        // For example, posGizmo (8, 0, 12) with size (4, 8, 4) gives an avoid
                        // centre at (10, 0, 14).
                        var posAvoid = new Vector3(posGizmo.x + size.x / 2, posGizmo.y,
                            posGizmo.z + size.z / 2);
                        // The avoid vector is zero, and shape, avoid flag and spawn flag come from
                        // the piece.
                        AddPropToAvoid(
                            posAvoid,
                            size,
                            Vector3.zero,
                            positionData.majorPiece.transformData.blockShape,
                            positionData.majorPiece.transformData.enemyAvoid,
                            positionData.majorPiece.transformData.avoidSpawnEnemy
                        );
                    }

                    // Flagged pieces get an ECS copy alongside the GameObject. Both exist after
                    // this block.
                    if (positionData.majorPiece.transformData.instanEntityAndObj)
                    {
                        if (positionData.majorPiece.piecePrefab == null)
                            continue;

                        // Entity props are kept in _propEntities so ClearMap can destroy them.
                        // LocalToWorld is written directly so the pose is right before the
                        // transform systems run.
                        var entityPrefab = _entityPropProvider.ConvertEntity(positionData.majorPiece.piecePrefab);

                        // Each spawn instantiates from the converted prefab, so every piece gets
                        // its own entity.
                        var instancedEntityProp = _entityManager.Instantiate(entityPrefab);

                        // The entity position adds the room's world position, because the entity
                        // is not parented under the room.
                        var propPosition = offsetPosition + positionData.majorPiece.transformData.offsetPosition +
                                           mapTransform.position;
                        _entityManager.SetComponentData(instancedEntityProp, new Translation()
                        {
                            Value = propPosition
                        });
                        // The rotation matches the GameObject's world rotation, with the side
                        // facing, random tilt and offset.
                        _entityManager.SetComponentData(instancedEntityProp, new Rotation()
                        {
                            Value = pieceY
                        });

                        // The matrix uses a uniform scale of 1, so the piece's configured scale is
                        // not applied to the entity.
                        _entityManager.SetComponentData(instancedEntityProp, new LocalToWorld()
                        {
                            Value = float4x4.TRS(
                                propPosition,
                                pieceY,
                                1
                            )
                        });

                        // Tracking the entity lets ClearMap destroy it, since it is not tied to
                        // the GameObject's life.
                        _propEntities.Add(instancedEntityProp);
                    }

                    // Avoid points go to both the prop manager and the chest spawner. Neither is
                    // checked for null on this major-piece path.
                    if (positionData.majorPiece.transformData.avoidInstanCorrupt)
                    {
                        var startPosition = offsetPosition + positionData.majorPiece.transformData.offsetPosition +
                                            mapTransform.position;
                        // The size is in tiles, and the loops below turn it into world units by
                        // multiplying by tileSize.
                        var size = (Vector3)positionData.majorPiece.transformData.size;

                        // An avoid point is added for every world unit of the piece's size times
                        // tileSize. For example, size (1, 1, 1) with a tile size of 4 adds 64
                        // points.
                        for (int x = 0; x < size.x * _mapConfig.tileSize; x++)
                        {
                            for (int y = 0; y < size.y * _mapConfig.tileSize; y++)
                            {
                                for (int z = 0; z < size.z * _mapConfig.tileSize; z++)
                                {
                                    var pos = new Vector3(startPosition.x + x, startPosition.y + y,
                                        startPosition.z + z);
                                    // Each point has a radius of 1 and is tagged with the piece
                                    // ID's name.
                                    _spawnPropManager.AddPositionToAvoidCorrupt(pos, 1,
                                        positionData.majorPiece.pieceID.ToString());
                                    _chestSpawner.AddPositionToAvoidCorrupt(pos, 1,
                                        positionData.majorPiece.pieceID.ToString());
                                }
                            }
                        }
                    }

                    // The handler sees the fully placed and named GameObject, after any entity and
                    // avoid data were added.
                    PostProcessMapObject(obj, positionData.majorPiece);

                    #endregion
                }

                // Only floor anchors spawn. Covered footprint cells have a null prefab.
                if (positionData.floorPiece.placed &&
                    positionData.floorPiece.piecePrefab != null)
                {
                    #region Floor Piece

                    // Floors are grouped by piece ID directly under the room, with no side level
                    // in between.
                    var floorParent =
                        mapTransform.Find(positionData.floorPiece.pieceID.ToString()) != null
                            ? mapTransform.Find(positionData.floorPiece.pieceID.ToString())
                            : new GameObject(positionData.floorPiece.pieceID.ToString()).transform;
                    floorParent.transform.SetParent(mapTransform);
                    floorParent.transform.localPosition = Vector3.zero;
                    // The floor is parented to its ID group, which sits at the room's origin.
                    var obj = Instantiate(positionData.floorPiece.piecePrefab, floorParent);
                    // Floor offsets scale by the main config's tileSize, as every grid position
                    // here does.
                    obj.transform.localPosition = offsetPosition + positionData.floorPiece.transformData
                        .offsetPosition;
                    // Shadows are turned off on floors in extra rooms just as on major pieces.
                    if (disableCastShadow)
                    {
                        var meshRenderers = obj.GetComponentsInChildren<MeshRenderer>();
                        if (meshRenderers.Length != 0)
                            foreach (var meshRenderer in meshRenderers)
                            {
                                meshRenderer.shadowCastingMode = ShadowCastingMode.Off;
                            }
                    }

                    // Floors are always placed with identity rotation, so offsetRotate and
                    // randomRotate in their data have no effect.
                    var pieceY = Quaternion.identity;
                    obj.transform.rotation = pieceY;

                    // posGizmo uses the room's local position, the same as for major pieces.
                    var posGizmo = obj.transform.localPosition + mapTransform.localPosition;
                    obj.transform.name = "(" + position.x + "," + position.y + "," + position.z + ") " +
                                         positionData.floorPiece.pieceID + " " +
                                         positionData.floorPiece.piecePrefab.name + " " + posGizmo;

                    // Avoid zones for floors use the same size rule as major pieces, adding one
                    // tile of height.
                    if (positionData.floorPiece.transformData.enemyAvoid ||
                        positionData.floorPiece.transformData.avoidSpawnEnemy)
                    {
                        var size = new Vector3(
                            positionData.floorPiece.transformData.size.x * _mapConfig.tileSize,
                            positionData.floorPiece.transformData.size.z * _mapConfig.tileSize + _mapConfig.tileSize,
                            positionData.floorPiece.transformData.size.y * _mapConfig.tileSize);
                        var posAvoid = new Vector3(posGizmo.x + size.x / 2, posGizmo.y,
                            posGizmo.z + size.z / 2);
                        AddPropToAvoid(
                            posAvoid,
                            size,
                            Vector3.zero,
                            positionData.floorPiece.transformData.blockShape,
                            positionData.floorPiece.transformData.enemyAvoid,
                            positionData.floorPiece.transformData.avoidSpawnEnemy
                        );
                    }

                    // The elevator's GameObject is handed to the stage controller, and its ready
                    // event is forwarded. Only the anchor cell has a prefab, so this runs once per
                    // elevator.
                    if (positionData.floorPiece.pieceID == PieceID.Elevator)
                    {
                        // Each elevator anchor replaces the controller's stored object, so the
                        // last elevator spawned is the one kept.
                        _stageController.ElevatorController = obj;
                        // GetComponent returns null when the prefab has no ElevatorController, and
                        // the Unity bool check below then skips the subscription.
                        ElevatorController elevatorController =
                            _stageController.ElevatorController.GetComponent<ElevatorController>();
                        if (elevatorController)
                        {
                            // The ready event is forwarded to the stage controller, which can then
                            // raise its own ready event.
                            elevatorController.OnReady += _stageController.EmitEventOnReady;
                        }
                    }

                    // Flagged floors get an ECS copy as well as the GameObject.
                    if (positionData.floorPiece.transformData.instanEntityAndObj)
                    {
                        if (positionData.floorPiece.piecePrefab == null)
                            continue;

                        // An explicit entity prefab is used when one is given, otherwise the
                        // visual prefab is converted.
                        var entityPrefab = _entityPropProvider.ConvertEntity(
                            positionData.floorPiece.entityPrefab != null
                                ? positionData.floorPiece.entityPrefab
                                : positionData.floorPiece.piecePrefab);

                        // One entity is instantiated per floor anchor from the converted prefab.
                        var instancedEntityProp = _entityManager.Instantiate(entityPrefab);

                        // The entity position includes the room's world position, because the
                        // entity has no parent.
                        var propPosition = offsetPosition + positionData.floorPiece.transformData.offsetPosition +
                                           mapTransform.position;
                        _entityManager.SetComponentData(instancedEntityProp, new Translation()
                        {
                            Value = propPosition
                        });
                        _entityManager.SetComponentData(instancedEntityProp, new Rotation()
                        {
                            Value = pieceY
                        });

                        _entityManager.SetComponentData(instancedEntityProp, new LocalToWorld()
                        {
                            Value = float4x4.TRS(
                                propPosition,
                                pieceY,
                                1
                            )
                        });

                        // The event fires only for floors and only after every transform component
                        // is set.
                        OnEntityInitiated?.Invoke(instancedEntityProp, positionData.floorPiece);

                        // The entity is tracked so ClearMap destroys it.
                        _propEntities.Add(instancedEntityProp);
                    }

                    // Unlike the major-piece path, floor avoid points are added only when both
                    // services exist.
                    if (_spawnPropManager != null && _chestSpawner != null &&
                        positionData.floorPiece.transformData.avoidInstanCorrupt)
                    {
                        var startPosition = offsetPosition + positionData.floorPiece.transformData.offsetPosition +
                                            mapTransform.position;
                        var size = (Vector3)positionData.floorPiece.transformData.size;

                        for (int x = 0; x < size.x * _mapConfig.tileSize; x++)
                        {
                            for (int y = 0; y < size.y * _mapConfig.tileSize; y++)
                            {
                                for (int z = 0; z < size.z * _mapConfig.tileSize; z++)
                                {
                                    var pos = new Vector3(startPosition.x + x, startPosition.y + y,
                                        startPosition.z + z);
                                    _spawnPropManager.AddPositionToAvoidCorrupt(pos, 1,
                                        positionData.floorPiece.pieceID.ToString());
                                    _chestSpawner.AddPositionToAvoidCorrupt(pos, 1,
                                        positionData.floorPiece.pieceID.ToString());
                                }
                            }
                        }
                    }

                    // The handler gets the floor object before it is stored for lookups.
                    PostProcessMapObject(obj, positionData.floorPiece);

                    // Only floor objects are stored, keyed by the rounded grid position.
                    // GetInstancedPieceData and GetMainFloorObjects look them up with the same
                    // key.
                    roomData.activeObjects[new PieceKey
                        { key = position.ToRounded(), piece = positionData.floorPiece.pieceID }] = obj;

                    #endregion
                }

                // Minor pieces include pit walls and grid decor. A cell can hold several of them.
                if (positionData.minorPieces.Count > 0)
                {
                    #region Minor Piece

                    // Each minor piece gets its own object, even when it shares a cell with
                    // others.
                    for (var ii = 0; ii < positionData.minorPieces.Count; ii++)
                    {
                        // Minor pieces use the same side, then ID, grouping as major pieces, so
                        // they share groups with major pieces of the same side and ID.
                        var placeParent = mapTransform.Find(positionData.minorPieces[ii].side.ToString()) != null
                            ? mapTransform.Find(positionData.minorPieces[ii].side.ToString())
                            : new GameObject(positionData.minorPieces[ii].side.ToString()).transform;
                        placeParent.transform.SetParent(mapTransform);
                        placeParent.transform.localPosition = Vector3.zero;
                        var pieceIDParent =
                            placeParent.Find(positionData.minorPieces[ii].pieceID.ToString()) != null
                                ? placeParent.Find(positionData.minorPieces[ii].pieceID.ToString())
                                : new GameObject(positionData.minorPieces[ii].pieceID.ToString()).transform;
                        pieceIDParent.transform.SetParent(placeParent);
                        pieceIDParent.transform.localPosition = Vector3.zero;

                        // The parents are still created for pieces with no prefab, so empty group
                        // objects can remain.
                        if (positionData.minorPieces[ii].piecePrefab == null) continue;
                        // The side facing is the starting rotation, unless the offset below
                        // replaces it.
                        var pieceY = positionData.minorPieces[ii].side switch
                        {
                            PlacePosition.Up => Quaternion.Euler(0, -90, 0),
                            PlacePosition.Down => Quaternion.Euler(0, 90, 0),
                            PlacePosition.Left => Quaternion.Euler(0, 180, 0),
                            PlacePosition.Right => Quaternion.identity,
                            _ => Quaternion.identity
                        };

                        // The object is parented to its ID group, which sits at the room's origin.
                        var obj = Instantiate(positionData.minorPieces[ii].piecePrefab, pieceIDParent);

                        // Shadows are turned off for minor pieces in extra rooms as well.
                        if (disableCastShadow)
                        {
                            var meshRenderers = obj.GetComponentsInChildren<MeshRenderer>();
                            if (meshRenderers.Length != 0)
                                foreach (var meshRenderer in meshRenderers)
                                {
                                    meshRenderer.shadowCastingMode = ShadowCastingMode.Off;
                                }
                        }

                        // A copy of the prefab's first shared material is made, so per-piece
                        // changes do not touch the shared asset. ClearMap destroys these copies.
                        if (positionData.minorPieces[ii].useInstanceMaterial)
                        {
                            // Both lookups take the first MeshRenderer in the hierarchy, so only
                            // that renderer gets the copied material.
                            var material = Instantiate(positionData.minorPieces[ii].piecePrefab
                                .GetComponentInChildren<MeshRenderer>().sharedMaterial);
                            // The copy is tracked so ClearMap can destroy it later.
                            _instancedMaterials.Add(material);
                            // Setting material on the renderer assigns the copy directly to this
                            // object's renderer.
                            obj.GetComponentInChildren<MeshRenderer>().material = material;
                        }

                        // Minor offsets add to the cell's scaled grid offset, so decor can sit
                        // anywhere within or around its tile.
                        obj.transform.localPosition = offsetPosition + positionData.minorPieces[ii].transformData
                            .offsetPosition;
                        var randomRotate = positionData.minorPieces[ii].transformData.randomRotate;

                        // The random tilt combines with the side facing, but is discarded if an
                        // offsetRotate is set.
                        pieceY = randomRotate != Vector3.zero
                            ? pieceY * Quaternion.Euler(Random.Range(0, randomRotate.x),
                                Random.Range(0, randomRotate.y), Random.Range(0, randomRotate.z))
                            : pieceY;
                        var offset = positionData.minorPieces[ii].transformData.offsetRotate;
                        // For minor pieces, a non-zero offsetRotate replaces the side facing and
                        // any random tilt.
                        pieceY = offset != Vector3.zero
                            ? Quaternion.Euler(offset.x, offset.y, offset.z)
                            : pieceY;
                        // A world rotation is set, so the parent groups' rotation does not change
                        // the piece.
                        obj.transform.rotation = pieceY;


                        // posGizmo uses the same room-relative rule as major pieces, so avoid
                        // zones line up across piece kinds.
                        var posGizmo = obj.transform.localPosition + mapTransform.localPosition;
                        obj.transform.name = "(" + position.x + "," + position.y + "," + position.z + ") " +
                                             positionData.minorPieces[ii].pieceID + " " +
                                             positionData.minorPieces[ii].piecePrefab.name + " " + posGizmo;

                        if (positionData.minorPieces[ii].transformData.enemyAvoid ||
                            positionData.minorPieces[ii].transformData.avoidSpawnEnemy)
                        {
                            // The box swaps y and z to match world axes and adds one tile of
                            // height. For example, size (2, 1, 1) with a tile size of 4 gives (8,
                            // 8, 4).
                            var size = new Vector3(
                                positionData.minorPieces[ii].transformData.size.x *
                                _mapConfig.tileSize,
                                positionData.minorPieces[ii].transformData.size.z * _mapConfig.tileSize +
                                _mapConfig.tileSize,
                                positionData.minorPieces[ii].transformData.size.y *
                                _mapConfig.tileSize);
                            var posAvoid = new Vector3(posGizmo.x + size.x / 2, posGizmo.y,
                                posGizmo.z + size.z / 2);
                            // Minor pieces can add vector-field obstacles and spawn blocks, but
                            // never entities or avoid points.
                            AddPropToAvoid(
                                posAvoid,
                                size,
                                Vector3.zero,
                                positionData.minorPieces[ii].transformData.blockShape,
                                positionData.minorPieces[ii].transformData.enemyAvoid,
                                positionData.minorPieces[ii].transformData.avoidSpawnEnemy
                            );
                        }
                    }

                    #endregion
                }
            }
        }

        /// <summary>
        /// Spawns the free decor points held outside the grid. Their keys are used directly as
        /// room-local positions, with no tile scaling, and the objects are grouped by piece ID then
        /// side.
        /// </summary>
        private void GenerateObjectDecorRandomPositionData(Transform mapTransform, RoomData roomData,
            bool disableCastShadow = false)
        {
            // The loop walks in reverse index order through ElementAt, which scans the dictionary
            // for each step.
            for (var i = roomData.decorRandomInsideRoomPositionData.Count - 1; i >= 0; i--)
            {
                var position = roomData.decorRandomInsideRoomPositionData.ElementAt(i).Key;
                var positionData = roomData.decorRandomInsideRoomPositionData.ElementAt(i).Value;
                // FreeRandom keys are already in world units, so there is no tileSize scaling. j
                // still maps to z and height to y.
                var offsetPosition = new Vector3(position.x,
                    position.z, position.y);
                // Entries always hold at least one piece, because each entry is created together
                // with its first piece.
                if (positionData.minorPieces.Count > 0)
                {
                    #region Minor Piece

                    // Each piece at a point gets its own object.
                    for (var ii = 0; ii < positionData.minorPieces.Count; ii++)
                    {
                        // Random decor is grouped by piece ID first and then by side, the reverse
                        // of the grid pieces.
                        var mainParent =
                            mapTransform.Find(positionData.minorPieces[ii].pieceID.ToString()) != null
                                ? mapTransform.Find(positionData.minorPieces[ii].pieceID.ToString())
                                : new GameObject(positionData.minorPieces[ii].pieceID.ToString()).transform;
                        // The ID group sits directly under the room, at its origin.
                        mainParent.transform.SetParent(mapTransform);
                        mainParent.transform.localPosition = Vector3.zero;
                        var placeParent =
                            mainParent.Find(positionData.minorPieces[ii].side.ToString()) != null
                                ? mainParent.Find(positionData.minorPieces[ii].side.ToString())
                                : new GameObject(positionData.minorPieces[ii].side.ToString()).transform;
                        placeParent.transform.SetParent(mainParent);
                        placeParent.transform.localPosition = Vector3.zero;

                        // The groups are still created when a piece has no prefab, so empty group
                        // objects can remain.
                        if (positionData.minorPieces[ii].piecePrefab == null) continue;
                        var pieceY = positionData.minorPieces[ii].side switch
                        {
                            PlacePosition.Up => Quaternion.Euler(0, -90, 0),
                            PlacePosition.Down => Quaternion.Euler(0, 90, 0),
                            PlacePosition.Left => Quaternion.Euler(0, 180, 0),
                            PlacePosition.Right => Quaternion.identity,
                            _ => Quaternion.identity
                        };

                        // The object is parented to the side group under the ID group.
                        var obj = Instantiate(positionData.minorPieces[ii].piecePrefab, placeParent);
                        // The point key itself is the offset. For example, key (3, 5, 0) gives
                        // local (3, 0, 5) before the piece's own offset.
                        obj.transform.localPosition = offsetPosition + positionData.minorPieces[ii].transformData
                            .offsetPosition;
                        // Shadows are turned off for free decor in extra rooms too.
                        if (disableCastShadow)
                        {
                            var meshRenderers = obj.GetComponentsInChildren<MeshRenderer>();
                            if (meshRenderers.Length != 0)
                                foreach (var meshRenderer in meshRenderers)
                                {
                                    meshRenderer.shadowCastingMode = ShadowCastingMode.Off;
                                }
                        }

                        var randomRotate = positionData.minorPieces[ii].transformData.randomRotate;

                        pieceY = randomRotate != Vector3.zero
                            ? pieceY * Quaternion.Euler(Random.Range(0, randomRotate.x),
                                Random.Range(0, randomRotate.y), Random.Range(0, randomRotate.z))
                            : pieceY;
                        var offset = positionData.minorPieces[ii].transformData.offsetRotate;
                        // A non-zero offsetRotate replaces the random tilt and side facing, as for
                        // grid minor pieces.
                        pieceY = offset != Vector3.zero
                            ? Quaternion.Euler(offset.x, offset.y, offset.z)
                            : pieceY;
                        obj.transform.rotation = pieceY;

                        // Free decor gets no avoid zones or entities, only a named GameObject.
                        obj.transform.name = "(" + position.x + "," + position.y + "," + position.z + ") " +
                                             positionData.minorPieces[ii].pieceID + " " +
                                             positionData.minorPieces[ii].piecePrefab.name;
                    }

                    #endregion
                }
            }
        }

        /// <summary>
        /// Turns lights on or off for each room, matching each room with its piece data by
        /// dictionary position.
        /// </summary>
        private void ConfigureLightAllMap(bool isDeferredRenderMode)
        {
            // Lighting is left alone when the V2 generator handles the map or no rooms exist.
            if (_levelSpawner.UseMapGeneratorV2 || _roomsDataDict.Count == 0) return;
            // Index 0 is lit with the main room's piece data, which sets the light chances.
            var mainMapData = _mapConfig.mapData.mainMapData;
            // ElementAt(0) is the main room because GenerateMap inserts it first.
            ConfigureLightsForRoom(_roomsDataDict.ElementAt(0).Key, mainMapData,
                isDeferredRenderMode);
            for (var i = 1; i < _roomsDataDict.Count; i++)
            {
                // This assumes one room per extra entry, in config order. For example, with three
                // rooms, index 1 uses extraMapDatas[0] and index 2 uses extraMapDatas[1].
                var extraMapData = _mapConfig.mapData.extraMapDatas[i - 1].extraMapData;
                ConfigureLightsForRoom(_roomsDataDict.ElementAt(i).Key, extraMapData,
                    isDeferredRenderMode);
            }
        }

        /// <summary>
        /// When lights are on, each light stays on with the chance set for its importance.
        /// Importance levels without an entry keep a chance of 1.
        /// </summary>
        private void ConfigureLightsForRoom(GameObject map, MapPiecesData mapPiecesData,
            bool isDeferredRenderMode = false)
        {
            // A new generator is made for each room and each call, so each mode change rerolls
            // which lights stay on.
            var uRandom = new URandom();
            // GetComponentsInChildren with no argument skips inactive objects, so lights on
            // inactive objects are not touched.
            var lightFXControllersOnLevel =
                map.GetComponentsInChildren<LightFXController>();
            // With deferred mode off, every light is turned off and no rolls are made.
            if (!isDeferredRenderMode)
            {
                foreach (var lightFXController in lightFXControllersOnLevel)
                {
                    lightFXController.TurnOffLight();
                }
            }
            else
            {
                // All lights are turned on first, so each roll can only turn a light off.
                foreach (var lightFXController in lightFXControllersOnLevel)
                {
                    lightFXController.TurnOnLight();
                }

                foreach (var lightFXController in lightFXControllersOnLevel)
                {
                    // The chance is matched to the light's importance. For example, importance
                    // with chance 0.5 keeps that light on only when Chancef returns true.
                    var importanceChance = mapPiecesData.lightImportanceInfos
                        .Find(x => x.lightImportance == lightFXController.LightImportance)
                        ?.chance ?? 1;
                    // A false roll turns the light off, so a chance of 1 is meant to keep the
                    // light on.
                    if (!uRandom.Chancef(importanceChance))
                    {
                        lightFXController.TurnOffLight();
                    }
                }
            }
        }

        /// <summary>
        /// enemyAvoid adds an obstacle to the vector field under group 0. avoidSpawnEnemy blocks
        /// enemy spawns in the box. In editor debug mode neither is added.
        /// </summary>
        private void AddPropToAvoid(Vector3 centerPosition, Vector3 size, Vector3 vector,
            BlockShape shapeID = BlockShape.Circle, bool enemyAvoid = false, bool avoidSpawnEnemy = false)
        {
            // Debug mode skips both registrations, so nothing needs undoing later.
            if (debugInEditor)
                return;


            if (enemyAvoid)
            {
                // Group 0 is used for every prop here, which lets RemovePropAvoid clear them all
                // with one call.
                _vectorFieldSystem.AddPropInRoom(
                    centerPosition,
                    0,
                    size,
                    vector,
                    shapeID
                );
            }

            // Spawn blocks need both the flag and the auto spawn manager.
            if (!avoidSpawnEnemy || _autoSpawnManager == null)
                return;

            // Each block stores its centre and size with an empty name. ClearMap empties the list.
            _autoSpawnManager.PositionAvoidSpawnEnemy.Add(new PositionAvoidSpawnEnemy()
                { name = "", position = centerPosition, size = size });
        }

        /// <summary>
        /// This removes group 0, which holds every prop added by AddPropToAvoid.
        /// </summary>
        private void RemovePropAvoid()
        {
            // Nothing is removed when the system was never obtained.
            if (_vectorFieldSystem == null)
                return;
            // Removes group 0, the group AddPropToAvoid uses, so all of this map's obstacles go at
            // once.
            _vectorFieldSystem.RemoveProps(0);
        }

        /// <summary>
        /// Cells with no placed piece and no prefab-bearing minor piece are removed, so later
        /// passes only walk cells in use. Cells covered by multi-tile pieces stay because they are
        /// marked placed.
        /// </summary>
        private void RemoveKeyHaveNoData(GameObject map)
        {
            // A key that is not a room does nothing.
            if (_roomsDataDict.ContainsKey(map))
                for (var i = _roomsDataDict[map].positionData.Count - 1; i >= 0; i--)
                {
                    // The walk goes backwards by index, and ElementAt is read again on each step,
                    // so removals do not shift entries that are still to be checked.
                    var p = _roomsDataDict[map].positionData.ElementAt(i).Value;
                    var key = _roomsDataDict[map].positionData.ElementAt(i).Key;
                    // A cell stays when its major or floor piece has a prefab or is marked placed.
                    // Covered cells of large pieces are therefore kept.
                    var stay = p.majorPiece.piecePrefab != null || p.majorPiece.placed ||
                               p.floorPiece.piecePrefab != null || p.floorPiece.placed;
                    // Minor pieces keep a cell only when one has a prefab. Pieces with null
                    // prefabs count as nothing.
                    for (var j = 0; j < p.minorPieces.Count; j++)
                    {
                        if (p.minorPieces[j].piecePrefab != null)
                        {
                            stay = true;
                            break;
                        }
                    }

                    // Removing empty cells shrinks the dictionary, which the spawn loop then
                    // walks.
                    if (!stay)
                        _roomsDataDict[map].positionData.Remove(key);
                }
        }

        private void HandleOnVictory()
        {
        }

        /// <summary>
        /// With no transform given, this generator's own children are cleared. Tracked entities and
        /// materials are freed whatever transform is passed.
        /// </summary>
        public void ClearMap(Transform mapTransform)
        {
            // Passing null clears this generator's own children.
            if (mapTransform == null)
            {
                mapTransform = this.transform;
            }

            // Children are cleared only when there are any. The true argument goes to the
            // ClearChildren extension as given.
            if (mapTransform.childCount > 0)
            {
                mapTransform.ClearChildren(true);
            }

            // Prop entities are destroyed through the EntityManager, because clearing GameObjects
            // does not remove them.
            if (_propEntities.Count > 0)
            {
                foreach (var entity in _propEntities)
                {
                    _entityManager.DestroyEntity(entity);
                }
            }

            // Collider entities are destroyed separately, for the same reason.
            if (_colliderOutSideEntity != null && _colliderOutSideEntity.Count > 0)
            {
                foreach (var entity in _colliderOutSideEntity)
                {
                    _entityManager.DestroyEntity(entity);
                }
            }

            // Obstacles in the vector field are removed before the spawn blocks below.
            RemovePropAvoid();
            // Spawn blocks are cleared only when the manager exists, matching the check
            // AddPropToAvoid makes before adding them.
            if (_autoSpawnManager != null)
            {
                _autoSpawnManager.PositionAvoidSpawnEnemy.Clear();
            }

            // The tracked object and entity lists are kept in editor debug mode, which makes no
            // entities.
            if (!debugInEditor)
            {
                _colliderOutSide.Clear();
                _propEntities.Clear();
            }

            // Emptying the dictionary makes later lookups fail until GenerateMap runs again. This
            // includes the main-room queries and ConfigureLightAllMap's early return.
            _roomsDataDict.Clear();
            // Clearing this list lets the next GenerateMap's List.Find return that map's sizes.
            _roomSizeData.Clear();
            
            // Lights are cleared only when a light effect manager was resolved.
            _lightEffectManager?.ClearAllLights();
            
            // Destroy is deferred and not allowed in edit mode, so debug mode frees materials
            // right away.
            if (!debugInEditor)
            {
                // Each tracked copy is destroyed, and the list is then emptied below.
                _instancedMaterials.ForEach(Destroy);
            }
            else
            {
                _instancedMaterials.ForEach(DestroyImmediate);
            }
            // The list is emptied in both modes, so no destroyed material stays tracked.
            _instancedMaterials.Clear();
        }

        #endregion
        
        #region OLD

        /// <summary>
        /// Debug mode skips entity conversion, avoid registration and the clearing of tracked
        /// lists, and frees copied materials with DestroyImmediate.
        /// </summary>
        [SerializeField] private bool debugInEditor = false;

        /// <summary>
        /// Builds a LevelData from plain arguments, clears the target, and runs GenerateMap on it.
        /// The chest data and duration fill the structure but are not read by GenerateMap.
        /// </summary>
        private void TestGenerateMap(MapData mapData, Transform mapTransform, GameObject chestPrefab,
            Vector2Int numbersChest,
            Vector2Int roomSize, Vector3 offsetPosition, int tileSize = 4, int numbersHeight = 3,
            int numbersDeep = 3)
        {
            // Passing null uses this generator's own transform as the map root.
            if (mapTransform == null)
            {
                mapTransform = this.transform;
            }

            if (roomSize == Vector2Int.zero)
            {
                // When no size is given, a random room of 4 to 9 tiles per side is used. The int
                // upper bound is excluded.
                roomSize = new Vector2Int(Random.Range(4, 10) * tileSize, Random.Range(4, 10) * tileSize);
            }

            // Clearing first resets the tracked lists and room sizes that GenerateMap relies on
            // being empty.
            ClearMap(mapTransform);

            // Only mapData matters to GenerateMap. It reads room size, offset, tile size, height
            // and depth from it.
            var mockLevelData = new LevelData()
            {
                levelDuration = 60,
                level = 0,
                chestData = new ChestConfig()
                {
                    durationSpawnChest = 10,
                    numbersChest = numbersChest,
                    timeStartSpawnChest = 0
                },
                mapData = new MapConfig()
                {
                    mapData = mapData,
                    roomSize = roomSize,
                    offsetPosition = offsetPosition,
                    tileSize = tileSize,
                    numbersHeight = numbersHeight,
                    numbersDeep = numbersDeep
                }
            };

            // Runs the full pipeline: data passes, colliders, spawning, effects and lights.
            GenerateMap(mockLevelData, mapTransform);
        }

        private void OnDrawGizmos()
        {
        }

        #endregion

        /// <summary>
        /// Replaces the current handler. Setting null turns post-processing off, because both
        /// overloads check for null.
        /// </summary>
        public void SetHandler(IMapGeneratorHandler handler)
        {
            _handler = handler;
        }

        /// <summary>
        /// The in modifier passes the floor piece by read-only reference, so the struct is not
        /// copied for the call.
        /// </summary>
        private void PostProcessMapObject(GameObject piece, in FloorPiece floorPiece)
        {
            if (_handler != null)
            {
                _handler.ProcessMapObject(piece, floorPiece);
            }
        }

        /// <summary>
        /// The major-piece overload is chosen by argument type, so the handler gets the matching
        /// piece data.
        /// </summary>
        private void PostProcessMapObject(GameObject piece, in MajorPiece majorPiece)
        {
            if (_handler != null)
            {
                _handler.ProcessMapObject(piece, majorPiece);
            }
        }

        /// <summary>
        /// This returns the first cell in the main room whose floor is part of the elevator, which
        /// may be a covered cell rather than the anchor.
        /// </summary>
        public bool GetElevatorKey(out Vector3 elevatorKey)
        {
            // The main room must be in the dictionary, so this must be called after GenerateMap
            // and before ClearMap.
            foreach (var pair in _roomsDataDict[_mainMapObj].positionData)
            {
                // After pruning, only cells with data remain, so elevator cells are always kept
                // because they are marked placed.
                if (pair.Value.floorPiece.pieceID == PieceID.Elevator)
                {
                    elevatorKey = pair.Key;
                    return true;
                }
            }

            elevatorKey = Vector3.zero;
            return false;
        }
        
        /// <summary>
        /// Returns null instead of throwing when the main room is missing or the key was never
        /// stored.
        /// </summary>
        public GameObject GetInstancedPieceData(PieceKey pieceKey)
        {
            if (_roomsDataDict.ContainsKey(_mainMapObj))
            {
                var roomData = _roomsDataDict[_mainMapObj];
                if (roomData.activeObjects.ContainsKey(pieceKey))
                {
                    // A GameObject's gameObject property returns itself, so this returns the
                    // stored object.
                    return roomData.activeObjects[pieceKey].gameObject;
                }
            }

            return null;
        }
        
        /// <summary>
        /// Returns the keys of main-room floors that spawned an object, and fills a map from each
        /// key to its transform.
        /// </summary>
        public List<PieceKey> GetMainFloorObjects(out Dictionary<PieceKey, Transform> transformMap)
        {
            // The main room must be in the dictionary, or the indexer throws.
            var roomData = _roomsDataDict[_mainMapObj];
            var floorPieceKeys = new List<PieceKey>();
            transformMap = new Dictionary<PieceKey, Transform>();
            // Every remaining cell is checked, including pit and wall cells, but only floor keys
            // that were stored are kept.
            foreach (var pair in roomData.positionData)
            {
                // Only single-tile floors that spawned an object are returned. Elevators and
                // multi-tile floors are left out.
                if (pair.Value.floorPiece.pieceID != PieceID.Elevator &&
                    pair.Value.floorPiece.size.x <= 1 && pair.Value.floorPiece.size.y <= 1)
                {
                    // The key is rounded in the same way as when the object was stored, so the
                    // lookup matches.
                    var key = pair.Key.ToRounded();
                    // The key uses the Floor ID, so only plain floors are matched. Elevator
                    // entries are stored with their own ID.
                    var pieceKey = new PieceKey() { key = key, piece = PieceID.Floor };
                    // Covered cells of multi-cell floors have no stored object, so the size test
                    // and this lookup both leave them out.
                    if (roomData.activeObjects.ContainsKey(pieceKey))
                    {
                        transformMap[pieceKey] = roomData.activeObjects[pieceKey].transform;
                        floorPieceKeys.Add(pieceKey);
                    }
                }
            }

            return floorPieceKeys;
        }
    }
}
