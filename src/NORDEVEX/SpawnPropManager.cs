/*
 * Places props across a rectangular map area, either on a noise-driven grid or as a random count
 * of physics props, each as a GameObject under a per-group child of this object or as an ECS
 * entity. SpawnPropRandomInMap clears the previous run, picks the prop list and dispatches each
 * group by spawn pattern. Every placement is checked against the map bounds and against the
 * circles in _positionHadPlacedProps, and each accepted placement adds its own circle. Physics
 * entities start with physics disabled; a coroutine enables the queued ones three seconds later
 * and sets _startCheckCollider, after which Update keeps collider-block GameObjects on their
 * entities.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;
using VContainer;
using Random = UnityEngine.Random;
using Quaternion = UnityEngine.Quaternion;
using float4 = Unity.Mathematics.float4;
using NORDEVEX.DungeonGenerator;
using Unity.Transforms;

namespace NORDEVEX
{
    public class SpawnPropManager : MonoBehaviour, ISpawnPropManager
    {
        [SerializeField]         private SpawnPropData          _data;
        /// <summary>
        /// Margin in cells that the noise grid skips on each side; with roomSize.x 20 and x 2, the
        /// grid visits columns 2 through 17.
        /// </summary>
        [SerializeField]         private Vector2Int             jitterSpawn = new Vector2Int(2,2);
        /// <summary>
        /// Prop groups for the current run, taken either from _data or from the map generator's
        /// finalized data.
        /// </summary>
        private                  List<PropData>                 _currentData;
        /// <summary>
        /// Optional prefab instantiated around an entity prop as a trigger volume. If it has a
        /// ColliderTriggerEntityPhysics component, that component is given the spawned entities;
        /// otherwise the entities go to the delayed physics queue.
        /// </summary>
        [SerializeField]         private GameObject             _colliderTriggerEnablePhysic;
        /// <summary>
        /// Name of the child that RGUtility.FindDeepChild looks for in a prefab or pile child; a
        /// copy of that child is kept as a GameObject that follows the entity.
        /// </summary>
        [SerializeField]         private string                 _colliderBlockName;
        private                  EntityManager                  _entityManager;
        private                  IEntityPropProvider            _entityPropProvider;
        private                  IMapGeneratorHandler           _handler;
        private                  IGameMaster                    _autoGameMaster;
        private                  ILevelSpawner                  _levelSpawner;
        private                  IMapGeneratorV2                _mapGeneratorV2;
        private                  TaskMasterSystem               _taskMasterSystem;
        /// <summary>
        /// Circles (centre and radius) already claimed by placed props; IsCorruptWithOtherPiece
        /// rejects any new prop that overlaps one. Spawning and AddPositionToAvoidCorrupt fill it,
        /// and ClearProp empties it.
        /// </summary>
        private                  List<PositionHadPlacedProp>    _positionHadPlacedProps;
        /// <summary>
        /// Every spawned entity; CheckClear and ClearProp destroy them.
        /// </summary>
        private                  List<Entity>                   _propsEntity;
        /// <summary>
        /// Entities spawned with physics disabled and no trigger; SpawnEntityPhysicsProp enables
        /// them after its delay and then empties the list.
        /// </summary>
        private                  List<PhysicsPropData>          _propEntitiesPhysics;
        /// <summary>
        /// Trigger GameObjects created for physics props; ClearProp destroys them.
        /// </summary>
        private                  List<GameObject>               _colliderTriggerPhysics;
        /// <summary>
        /// Maps each collider-block copy to the entity it follows; CheckColliderBlock copies the
        /// entity's Translation and Rotation onto the key and drops pairs whose entity is gone.
        /// </summary>
        private                  Dictionary<GameObject, Entity> _colliderBlock;
        /// <summary>
        /// Set when the delayed physics enable finishes and cleared at the start of a spawn and by
        /// CheckClear; it gates the per-frame collider-block sync.
        /// </summary>
        private                  bool                           _startCheckCollider;
        public                   bool                           Initialized { get; private set; }

        private void Awake()
        {
            // If the ECS world isn't ready yet, Initialize waits for the world-created event,
            // because the EntityManager and TaskMasterSystem come from
            // World.DefaultGameObjectInjectionWorld.
            if (!Initialized)
            {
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
        /// Resolves the services from the shared VContainer container and creates the bookkeeping
        /// collections. Until it runs, the lists and dictionary are null, so members that use them
        /// without a null check, such as ClearProp and CheckColliderBlock, would throw.
        /// </summary>
        private void Initialize()
        {
            _entityManager      = World.DefaultGameObjectInjectionWorld.EntityManager;
            _entityPropProvider = CoreLifetimeScope.SharedContainer.Resolve<IEntityPropProvider>();
            _autoGameMaster     = CoreLifetimeScope.SharedContainer.Resolve<IGameMaster>();
            _levelSpawner       = CoreLifetimeScope.SharedContainer.Resolve<ILevelSpawner>();
            _mapGeneratorV2     = CoreLifetimeScope.SharedContainer.Resolve<IMapGeneratorV2>();
            _taskMasterSystem   = World.DefaultGameObjectInjectionWorld.GetExistingSystem<TaskMasterSystem>();

            _positionHadPlacedProps =  new List<PositionHadPlacedProp>();
            _propsEntity            =  new List<Entity>();
            _propEntitiesPhysics    =  new List<PhysicsPropData>();
            _colliderTriggerPhysics =  new List<GameObject>();
            _colliderBlock          =  new Dictionary<GameObject, Entity>();
            Initialized             =  true;
        }

        private void Update()
        {
            if (!_startCheckCollider) return;

            // While the flag is set, this queues the collider-block sync through TaskMasterSystem
            // once per frame instead of calling it directly.
            _taskMasterSystem.AddUpdateCallback(() => { CheckColliderBlock(); });
        }

        /// <summary>
        /// Records a claimed circle that later placements must avoid. It does nothing before
        /// Initialize, when the list is null, and it skips an entry that Contains already finds in
        /// the list.
        /// </summary>
        public void AddPositionToAvoidCorrupt(Vector3 position, float radius, string propName = " ")
        {
            var data = new PositionHadPlacedProp { position = position, radius = radius, propName = propName };
            if (_positionHadPlacedProps != null && !_positionHadPlacedProps.Contains(data))
                _positionHadPlacedProps.Add(data);
        }

        /// <summary>
        /// Handler that post-processes GameObject props of groups with modColor set; when no
        /// handler is set, those props stay as instantiated.
        /// </summary>
        public void AddHandler(IMapGeneratorHandler handler) { _handler = handler; }

        /// <summary>
        /// Reset that SpawnPropRandomInMap runs before placing: removes child GameObjects, destroys
        /// tracked entities, destroys all collider blocks and stops the collider sync. Unlike
        /// ClearProp, it keeps the placed-circle list and the trigger objects, so circles from
        /// earlier calls still block new placements.
        /// </summary>
        private void CheckClear()
        {
            if (transform.childCount > 0)
            {
                RGUtility.ClearChildren(transform, true);
            }

            if (_propsEntity != null && _propsEntity.Count > 0)
            {
                foreach (var propEntity in _propsEntity)
                    _entityManager.DestroyEntity(propEntity);
            }

            CheckClearColliderBlock(true);

            _startCheckCollider = false;
        }

        private void CheckColliderBlock()
        {
            if (_colliderBlock.Count > 0)
            {
                // Walks from the last pair down by index because matching pairs are removed during
                // the walk; ElementAt enumerates the dictionary again on each step.
                for (var i = _colliderBlock.Count - 1; i >= 0; i--)
                {
                    var data = _colliderBlock.ElementAt(i);
                    // In Unity a destroyed GameObject compares equal to null, so blocks destroyed
                    // elsewhere are skipped but keep their entry.
                    if (data.Key == null) continue;

                    // Entity.Null is also rejected, so a default handle counts as gone.
                    var hasEntity = _entityManager.Exists(data.Value) && data.Value != Entity.Null;
                    if (hasEntity)
                    {
                        float3 position = _entityManager.GetComponentData<Translation>(data.Value).Value;
                        quaternion rotation = _entityManager.GetComponentData<Rotation>(data.Value).Value;
                        
                        data.Key.transform.position = position;

                        data.Key.transform.rotation = rotation;
                    }
                    else if (!hasEntity && data.Key != null)
                    {
                        // The entity no longer exists, so the block has nothing to follow; it is
                        // destroyed and its pair removed.
                        Destroy(data.Key);
                        _colliderBlock.Remove(data.Key);
                    }
                }
            }
        }

        /// <summary>
        /// With clearAll false this does the same sync as CheckColliderBlock. With clearAll true it
        /// destroys every block that still has a live GameObject and then empties the dictionary,
        /// including entries whose GameObject was already null.
        /// </summary>
        private void CheckClearColliderBlock(bool clearAll = false)
        {
            if (_colliderBlock.Count > 0)
            {
                for (var i = _colliderBlock.Count - 1; i >= 0; i--)
                {
                    var data = _colliderBlock.ElementAt(i);
                    if (data.Key == null) continue;

                    var hasEntity = _entityManager.Exists(data.Value) && data.Value != Entity.Null;
                    if (hasEntity && !clearAll)
                    {
                        // Move collider block to entity position and rotation
                        Vector3    position    = _entityManager.GetComponentData<Translation>(data.Value).Value;
                        Quaternion rotation    = _entityManager.GetComponentData<Rotation>(data.Value).Value;
                        data.Key.transform.position = position;
                       
                        data.Key.transform.rotation = rotation;

                    }
                    else if (!hasEntity || (clearAll && data.Key != null))
                    {
                        Destroy(data.Key);
                        _colliderBlock.Remove(data.Key);
                    }
                }
                // Clear catches the entries skipped by the null-key check, which the loop never
                // removes.
                if (clearAll)
                    _colliderBlock.Clear();
            }
        }

        /// <summary>
        /// Full teardown for callers: removes child GameObjects, destroys tracked entities, forgets
        /// the placed circles and destroys trigger objects. It does not touch the collider blocks,
        /// the delayed physics list or _startCheckCollider.
        /// </summary>
        public void ClearProp()
        {
            if (transform.childCount > 0)
            {
                RGUtility.ClearChildren(transform, true);
            }

            if (_propsEntity != null && _propsEntity.Count > 0)
            {
                foreach (var propEntity in _propsEntity)
                    _entityManager.DestroyEntity(propEntity);
            }
            
            // Clear data
            _positionHadPlacedProps.Clear();
            _propsEntity?.Clear();
            if (_colliderTriggerPhysics.Count > 0)
            {
                for (int i = _colliderTriggerPhysics.Count - 1; i >= 0; i--)
                {
                    // The null check skips triggers that were already destroyed elsewhere.
                    if (_colliderTriggerPhysics[i] != null)
                        Destroy(_colliderTriggerPhysics[i]);
                }

                _colliderTriggerPhysics.Clear();
            }
            
        }

        /// <summary>
        /// Entry point for one map. mapLayout.x and .y give the map origin and .z and .w its width
        /// and depth, as IsCorruptWithMap reads them; roomSize sets the extent sampled for
        /// positions. Groups run in list order, so earlier groups claim space first.
        /// </summary>
        public void SpawnPropRandomInMap(int level, float4 mapLayout, Vector2 roomSize)
        {
            _startCheckCollider = false;
            
            CheckClear();

            _currentData = _data.spawnData;

            // The map generator's finalized prop list replaces the serialized one only when the
            // level spawner uses that generator and the list has at least one entry; an empty or
            // missing list falls back to _data.
            if (_levelSpawner != null && _levelSpawner.UseMapGeneratorV2 && _mapGeneratorV2.FinalizeData.SpawnPropData != null &&
                _mapGeneratorV2.FinalizeData.SpawnPropData.spawnData != null &&
                _mapGeneratorV2.FinalizeData.SpawnPropData.spawnData.Count > 0)
            {
                _currentData = _mapGeneratorV2.FinalizeData.SpawnPropData.spawnData;
            }

            // Moves this object to the map origin so that child positions can be given relative to
            // the map corner.
            transform.localPosition = new Vector3(mapLayout.x, 0, mapLayout.y);

            foreach (var data in _currentData)
            {
                // Each group gets a child named after it, which the spawn methods look up by name
                // with transform.Find; an existing child with that name is reused.
                if (transform.Find(data.name) == null)
                {
                    var propObj = new GameObject(data.name);
                    propObj.transform.SetParent(transform);
                    propObj.transform.localPosition = Vector3.zero;
                }

                // Spawn patterns other than these two place nothing.
                switch (data.spawnPattern)
                {
                    case SpawnPattern.PerlinNoise:
                        SpawnByPerlinNoise(data, mapLayout, roomSize);
                        break;
                    case SpawnPattern.Physic:
                        SpawnPhysicsProp(data, roomSize, mapLayout);
                        break;

                }
            }

            // Starts the delayed physics enable; each call starts its own coroutine.
            StartCoroutine(SpawnEntityPhysicsProp());
        }

        /// <summary>
        /// Walks a grid of integer cells inside the room, minus the jitterSpawn margin. For each
        /// cell it rolls a prefab, rejects the cell on overlap, then asks the noise generator
        /// whether to place. Each placed prop records its circle so that later cells avoid it.
        /// </summary>
        private void SpawnByPerlinNoise(PropData propData, float4 mapLayout, Vector2 roomSize)
        {
            var perlinNoise       = propData.noiseSetting;
            var props             = propData.propPrefabsData;
            var chanceTable       = new ChanceTable <int>();

            foreach (var prefabData in props)
            {
                // The chance table maps each prefab's chance to its list index, which Roll
                // returns.
                chanceTable.AddRange(prefabData.chance, props.IndexOf(prefabData));
            }
            
            var random = URandom.CreateSeeded();
            var generator = new NoiseGenerator(perlinNoise);

            generator.Init(random);

            var width     = ( int ) roomSize.x;
            var height    = ( int ) roomSize.y;
            var count     = 0;
            var propRoot  = transform.Find(propData.name).gameObject;
            var maxCount  = 0;
            // limitNumber (0,0) means no cap. Otherwise the int Random.Range excludes its upper
            // bound, so (5,10) caps the group at 5 to 9 props, and a result of 0 also leaves the
            // group uncapped.
            if(propData.limitNumber != Vector2Int.zero)
                maxCount = Random.Range(propData.limitNumber.x, propData.limitNumber.y);
            var needCheckMaxCount = maxCount > 0;
            for (var x = jitterSpawn.x; x < width - jitterSpawn.x; x++)
            {
                for (var y = jitterSpawn.y; y < height - jitterSpawn.y; y++)
                {
                    // A prefab is rolled for every cell before any check, so rejected cells still
                    // consume rolls from the seeded random.
                    var       prefabData       = props[chanceTable.Roll(random)];
                    var       spawnPos         = new Vector2(x, y);
                    // Cell coordinates become local x and z relative to the map corner; adding
                    // mapLayout.x and .y gives the point that the overlap and bound checks compare
                    // against mapLayout.
                    var       localPos         = new Vector3(spawnPos.x, 0, spawnPos.y) + prefabData.offsetPosition;
                    var       worldPos         = localPos + new Vector3(mapLayout.x, 0, mapLayout.y);
                    var       isCorruptOther   = IsCorruptWithOtherPiece(worldPos, prefabData.radius);
                    var       isCorruptWithMap = IsCorruptWithMap(worldPos, prefabData.radius, mapLayout);

                    // A cell that overlaps a claimed circle or the map edge is skipped before the
                    // noise is sampled.
                    if(isCorruptOther || isCorruptWithMap) continue;
                    var value = 0f;
                    var success = generator.Generate(spawnPos, ref value);
                
                    if (!success) continue;
                    
                    // Once the cap is reached, the remaining cells are still walked but nothing
                    // more is placed.
                    if(needCheckMaxCount && count >= maxCount) continue;
                    
                    // A random yaw from 0 to 180 degrees via UnityEngine.Quaternion.Euler is
                    // combined with offsetRotation, which goes through Unity.Mathematics
                    // quaternion.Euler in ZXY order; that function reads its angles as radians.
                    var rots = Quaternion.Euler(0, Random.Range(0f, 180f), 0) * quaternion.Euler(prefabData.offsetRotation.x, prefabData.offsetRotation.y, prefabData.offsetRotation.z, math.RotationOrder.ZXY);
                    if(prefabData.instantiateEntity)
                    {
                        var prefabEntity  = _entityPropProvider.ConvertEntity(prefabData.propPrefab);
                        var entity        = _entityManager.Instantiate(prefabEntity);
                        // Entities have no parent here, so the local point is converted to a world
                        // position through this transform, which now sits at the map origin.
                        var worldPosition = transform.TransformPoint(localPos);
                        _entityManager.SetComponentData(entity, new Translation   { Value        = worldPosition });
                        _entityManager.SetComponentData(entity, new Rotation      { Value        = rots });
                        _entityManager.SetComponentData(entity, new LocalToWorld  { Value        = new float4x4(new float3x3(rots), worldPosition) });
                        _propsEntity.Add(entity);
                    }
                    else
                    {
                        var prop = Instantiate(prefabData.propPrefab,propRoot.transform);
                        prop.transform.localPosition = localPos;
                        prop.transform.rotation      = rots;
                        // The name carries the map-space position.
                        prop.transform.name          = propData.name + " " + worldPos;
                        if (propData.modColor && _handler != null)
                        {
                            _handler.ProcessProp(prop, in propData);
                        }
                    }

                    // Props with radius 0 leave no circle, so other props may overlap them; count
                    // grows for every placed prop whatever its radius.
                    if(prefabData.radius > 0) AddPositionToAvoidCorrupt(worldPos, prefabData.radius, propData.name);
                    count++;
                    
                }
            }
        }

        /// <summary>
        /// Runs a random number of iterations. Each iteration rolls a prefab and picks a position,
        /// either anywhere two units in from the room edge or, for NearEdgeMap, near a corner. It
        /// then rejects overlaps and hands off to the single-prop or pile spawner. Skipped
        /// iterations are not retried, so the group can end up with fewer than count props.
        /// </summary>
        private void SpawnPhysicsProp(PropData propData, Vector2 roomSize, float4 mapLayout)
        {
            var propRoot           = transform.Find(propData.name).gameObject;
            var random             = URandom.CreateSeeded();
            var locationPropPrefab = propData.propPrefabsData;
            var chanceTable        = new ChanceTable <int>();
            foreach (var prefabData in locationPropPrefab)
            {
                chanceTable.AddRange(prefabData.chance, locationPropPrefab.IndexOf(prefabData));
            }

            // limitNumber (3,6) gives 3, 4 or 5 iterations; (0,0) gives none.
            var count            = UnityEngine.Random.Range(propData.limitNumber.x, propData.limitNumber.y);
            
            for (var i = 0; i < count; i++)
            {
                var data           = propData.propPrefabsData[chanceTable.Roll(random)];
                var propType           = data.propType;
                
                // A None entry uses up an iteration without placing anything.
                if (propType == PropType.None) continue;
                
                var roomSizeX      = roomSize.x;
                var roomSizeY      = roomSize.y;
                var prefab         = data.propPrefab;
                // These calls use the float Random.Range because roomSize is float, so both ends
                // are reachable: a 20 by 16 room gives x from 2 to 18 and z from 2 to 14, before
                // offsetPosition is added.
                var spawnPos       = data.offsetPosition + new Vector3(Random.Range(2, roomSize.x-2), 0, Random.Range(2, roomSize.y-2));
                if (propData.positionSpawnPattern == PositionSpawnPattern.NearEdgeMap)
                {
                    var edgeJitter = propData.jitterSpawnNearEdge;
                    // Each side band starts two units plus the prop radius in from the room edge
                    // and is jitterSpawnNearEdge wide; with room 20, jitter x 3 and radius 0.5,
                    // xMin falls in 2.5 to 5.5 and xMax in 14.5 to 18.
                    var xMin       = Random.Range(2 + data.radius, 2 + edgeJitter.x + data.radius);
                    var xMax       = Random.Range(roomSizeX - 2 - edgeJitter.x - data.radius, roomSizeX - 2);
                    var zMin       = Random.Range(2 + data.radius, 2 + edgeJitter.y + data.radius);
                    var zMax       = Random.Range(roomSizeY - 2 - edgeJitter.y - data.radius, roomSizeY - 2);
                    // Two coin flips pick the x side and the z side, so the prop lands in one of
                    // the four corner zones.
                    var xRand      = Random.Range(0, 2);
                    var zRand      = Random.Range(0, 2);
                     spawnPos      = data.offsetPosition + new Vector3(xRand > 0? xMax : xMin, 0, zRand > 0 ? zMin : zMax);
                    var testCount = 0;
                    // Repeats while either coordinate, after offsetPosition, lies strictly inside
                    // the inner band. Each retry draws from the low-x, low-z corner range (2 +
                    // radius to 2 + jitter - radius). After 100 tries the last position is kept
                    // even if it still fails.
                    while ((spawnPos.x > 2 + edgeJitter.x + data.radius && spawnPos.x < roomSizeX - edgeJitter.x - 2 - data.radius) || (spawnPos.z > 2 + edgeJitter.y + data.radius && spawnPos.z < roomSizeY - data.radius - edgeJitter.y - 2))
                    {
                        testCount++;
                        spawnPos   = data.offsetPosition + new Vector3(Random.Range(2 + data.radius, 2 + edgeJitter.x - data.radius), 0, Random.Range(2 + data.radius, 2 + edgeJitter.y - data.radius));
                        if (testCount >= 100)
                        {
                            break;
                        }
                    }
                }

                // Yaw only, 0 to 180 degrees.
                var spawnRots    = Quaternion.Euler(0, Random.Range(0f, 180f), 0);
                var worldPosition = spawnPos + new Vector3(mapLayout.x, 0, mapLayout.y);
                var isCorruptOther   = IsCorruptWithOtherPiece(worldPosition, data.radius);
                var isCorruptWithMap = IsCorruptWithMap(worldPosition, data.radius, mapLayout);
                // Rejected positions are not retried.
                if(isCorruptOther || isCorruptWithMap) continue;

                // The circle is claimed for the whole prop or pile before the prop type is looked
                // at.
                if (data.radius > 0) AddPositionToAvoidCorrupt(worldPosition, data.radius, propData.name); 
                
                // Other prop types place nothing, although their circle has already been recorded.
                switch (propType)
                {
                    case PropType.SingleProp:
                        SpawnPhysicsSingleProp(data, prefab, spawnPos, worldPosition,  spawnRots, data.instantiateEntity, propRoot.transform);
                        break;
                    case PropType.PropPiles:
                        SpawnPhysicsPilesOfProp(data, prefab, spawnPos, worldPosition, spawnRots,  mapLayout, data.instantiateEntity, propRoot.transform);
                        break;
                }
                
                
            }
        }

        /// <summary>
        /// Spawns one physics prop. As an entity it is created with physics off and then either
        /// handed to a trigger object along with the EntityManager, or queued for
        /// SpawnEntityPhysicsProp. A collider-block child of the prefab is copied as a GameObject
        /// that follows the entity. Without instantiateEntity the prop is a plain GameObject under
        /// the group child, at the local spawn position.
        /// </summary>
        private void SpawnPhysicsSingleProp(PropPrefabData data, GameObject prefab, Vector3 spawnPos, Vector3 worldPosition, UnityEngine.Quaternion rots, bool instantiateEntity, Transform parentTransform)
        {
            if (instantiateEntity)
            {
                ColliderTriggerEntityPhysics colliderTriggerEntity = null;
                if (_colliderTriggerEnablePhysic != null && data.useTriggerEnablePhysics)
                {
                    GameObject colliderTrigger = Instantiate(_colliderTriggerEnablePhysic);
                    colliderTrigger.transform.position = worldPosition;
                    // The trigger is scaled uniformly by radiusTrigger.
                    colliderTrigger.transform.localScale = Vector3.one * data.radiusTrigger;
                    colliderTriggerEntity = colliderTrigger.GetComponent<ColliderTriggerEntityPhysics>();
                }

                var checkBlockCollider = data.useBlockCollider;
                // The block is looked up on the prefab, not on the instance, and its copy below is
                // parented to this manager rather than to the group child.
                var colliderBlock = global::RGUtility.FindDeepChild(prefab.transform, _colliderBlockName);
                var prefabEntity  = _entityPropProvider.ConvertEntity(prefab);
                var entity        = _entityManager.Instantiate(prefabEntity);
                _entityManager.SetComponentData(entity, new Translation   { Value        = worldPosition });
                _entityManager.SetComponentData(entity, new Rotation      { Value        = rots });
                _entityManager.SetComponentData(entity, new LocalToWorld  { Value        = new float4x4(new float3x3(rots), spawnPos) });
                _propsEntity.Add(entity);
                
                // Cut an collider block of prefab
                if (checkBlockCollider && colliderBlock != null)  
                {
                    var blockGo = Instantiate(colliderBlock.gameObject, transform);
                    blockGo.transform.position = worldPosition;
                    // This pairing lets CheckColliderBlock move the block with the entity and
                    // destroy it once the entity no longer exists.
                    _colliderBlock.Add(blockGo, entity);
                }

                // Physics stays off until SpawnEntityPhysicsProp enables the queued entities;
                // entities given to a trigger are left to that component.
                ECSUtils.DisablePhysics(_entityManager, entity);
                if (colliderTriggerEntity != null)
                {
                    colliderTriggerEntity.PhysicsEntities.Add(entity);
                    colliderTriggerEntity.EntityManager = _entityManager;
                    _colliderTriggerPhysics.Add(colliderTriggerEntity.gameObject);
                }
                else
                {
                    // entityPhysicsConvert holds the converted prefab entity;
                    // SpawnEntityPhysicsProp reads only entityNonPhysics.
                    _propEntitiesPhysics.Add(new PhysicsPropData { entityNonPhysics = entity, entityPhysicsConvert = prefabEntity});
                }
            }
            else
            {
                //Spawn object
                var prefabSpawn = Instantiate(prefab, parentTransform);
                prefabSpawn.transform.localPosition = spawnPos;
                prefabSpawn.transform.rotation = rots;
                prefabSpawn.transform.name = prefabSpawn.name + " " + worldPosition;
            }
        }

        /// <summary>
        /// Spawns every direct child of the prefab as its own prop, rotating the child's local
        /// offset by the pile rotation around the pile position. When a trigger object is used, it
        /// covers all children of the pile; without one, each child entity is queued separately for
        /// the delayed physics enable. A prefab with no children places nothing.
        /// </summary>
        private void SpawnPhysicsPilesOfProp(PropPrefabData data, GameObject prefab, Vector3 spawnPos, Vector3 worldPosition,  Quaternion rots, float4 mapLayout, bool instantiateEntity, Transform parentTransform)
        {
            if (prefab.transform.childCount > 0 == false)
                return;
            // Lifts the GameObject children slightly; entity children use worldPosition, whose
            // height this line does not change.
            spawnPos.y = 0.2f;
            //Spawn physic object
            
            
            ColliderTriggerEntityPhysics colliderTriggerEntity = null;
            if (_colliderTriggerEnablePhysic != null && data.useTriggerEnablePhysics)
            {
                GameObject colliderTrigger = Instantiate(_colliderTriggerEnablePhysic);
                colliderTrigger.transform.position = worldPosition;
                colliderTrigger.transform.localScale = Vector3.one * data.radiusTrigger;
                colliderTriggerEntity = colliderTrigger.GetComponent<ColliderTriggerEntityPhysics>();
            }
            
            var checkBlockCollider = data.useBlockCollider;
            var childCount = prefab.transform.childCount;
            for (int i = 0; i < childCount; i++)
            {
                var propChild           = prefab.transform.GetChild(i).gameObject;
        
                // A pile at (10,0,5) with a 90 degree yaw and a child at local (1,0,0) puts that
                // child at (10,0,4).
                var propPos        = (float3)worldPosition + math.mul(rots, propChild.transform.localPosition);
                var propRot         = math.mul(rots, propChild.transform.rotation);

                var colliderBlock = global::RGUtility.FindDeepChild(propChild.transform, _colliderBlockName);
                if (instantiateEntity)
                {
                     var prefabEntity       = _entityPropProvider.ConvertEntity(propChild);
                    var entity             = _entityManager.Instantiate(prefabEntity);
                    _entityManager.SetComponentData(entity, new Translation  { Value        = propPos });
                    _entityManager.SetComponentData(entity, new Rotation     { Value        = propRot });
                    _entityManager.SetComponentData(entity, new LocalToWorld { Value        = new float4x4(new float3x3(propRot), propPos) });
                    _propsEntity.Add(entity);
                    ECSUtils.DisablePhysics(_entityManager, entity);
                    
                    if (colliderTriggerEntity != null)
                    {
                        colliderTriggerEntity.PhysicsEntities.Add(entity);
                        colliderTriggerEntity.EntityManager = _entityManager;
                        // The trigger GameObject is added once per child entity, so the list can
                        // hold it several times.
                        _colliderTriggerPhysics.Add(colliderTriggerEntity.gameObject);
                    }
                    else
                    {
                        _propEntitiesPhysics.Add(new PhysicsPropData { entityNonPhysics = entity, entityPhysicsConvert = prefabEntity});
                    }
                    
                    // Cut an collider block of prefab
                    if (checkBlockCollider && colliderBlock != null)
                    {
                        var blockGo = Instantiate(colliderBlock.gameObject, transform);
                        // The block starts at the pile centre; once the collider sync runs,
                        // CheckColliderBlock moves it onto its own entity.
                        blockGo.transform.position = worldPosition;
                        _colliderBlock.Add(blockGo, entity);
                    }
                    
                }
                else
                {
                    //Spawn object
                    var spawnProp = Instantiate(propChild, parentTransform);   
                    // The GameObject path rotates the child's offset by the pile yaw but keeps the
                    // child's own rotation, unlike the entity path.
                    spawnProp.transform.localPosition = spawnPos + rots * propChild.transform.localPosition;
                    spawnProp.transform.rotation = propChild.transform.rotation;
                    spawnProp.transform.name = spawnProp.name + " " + worldPosition;
                }
                    
            }
        }

        /// <summary>
        /// Two circles overlap when the distance between centres is at most the sum of the radii:
        /// with a claimed radius 1 at the origin, a radius 0.5 prop at (1.5,0,0) gives 1.5 &lt;=
        /// 1.5 and is rejected. Vector3.Distance includes y, so height differences count too.
        /// </summary>
        private bool IsCorruptWithOtherPiece(Vector3 position, float radius)
        {
            if (_positionHadPlacedProps == null)
                return false;
            
            foreach (var spPosition in _positionHadPlacedProps)
            {
                var dist = Vector3.Distance(position, spPosition.position);
                if (dist <= (spPosition.radius + radius))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Reads mapLayout as origin x and z in .x and .y, width in .z and depth in .w, and rejects
        /// any circle that touches or crosses an edge: layout (10,20,30,40) with radius 1 allows
        /// centres only with x strictly between 11 and 39 and z strictly between 21 and 59.
        /// </summary>
        private bool IsCorruptWithMap(Vector3 position, float radius, float4 mapLayout)
        {
       
            if (position.x - radius <= mapLayout.x || 
                position.x + radius  >= mapLayout.x + mapLayout.z ||
                position.z - radius <= mapLayout.y ||
                position.z + radius >= mapLayout.y + mapLayout.w)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Waits three seconds of scaled game time, then enables physics on queued entities that
        /// still exist, skipping any destroyed in the meantime, and empties the queue. Setting
        /// _startCheckCollider afterwards starts the collider-block sync.
        /// </summary>
        private IEnumerator SpawnEntityPhysicsProp()
        {
            yield return new WaitForSeconds(3f);
            if (_propEntitiesPhysics.Count > 0)
            {
                foreach (var prefabData in _propEntitiesPhysics)
                {
                    if (_entityManager.Exists(prefabData.entityNonPhysics))
                    {
                        ECSUtils.EnablePhysics(_entityManager, prefabData.entityNonPhysics);
                    }
                }
            }
            _propEntitiesPhysics.Clear();
            _startCheckCollider = true;

        }
    }
}
