/*
 * Places chest props as ECS entities inside a rectangular room and keeps a GameObject collider in
 * step with each one. Initialization waits until the ECS world exists, resolves services from the
 * shared container and converts the chest prefab into an entity once. Spawning clones that entity,
 * sets its hit points from the current level, raises it to a drop height over a ground indicator,
 * and records each entity with its collider in a dictionary. Update copies each live chest's
 * translation and rotation onto its collider, and HandleOnClearMap tears everything down along
 * with the list of blocked circles that callers fill.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NORDEVEX.DungeonGenerator;
using NORDEVEX.FSM;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Physics;
using Unity.Transforms;
using UnityEngine;
using VContainer;

namespace NORDEVEX
{
    public class ChestSpawner : MonoBehaviour, IChestSpawner
    {
        private IGameStateProvider _gameStateProvider;
        private IEntityPropProvider _entityPropProvider;
        private ILevelSpawner _levelSpawner;
        private EntityPropManifest _entityPropManifest;
        private IMapGenerator _mapGenerator;
        private IMapGeneratorV2 _mapGeneratorV2;
        
        
        /// <summary>
        /// Chests spawn this high above the ground; the same value divided by gravity sets the
        /// indicator's timer.
        /// </summary>
        [SerializeField] private float offsetYSpawnChest = 10f;
        /// <summary>
        /// Height of the ground indicator entity under each chest.
        /// </summary>
        [SerializeField] private float offsetYSpawnChestIndicator = 0.1f;
        private GameConfig gameConfig;
        [SerializeField] private GameObject chestColliderPrefab;
        [SerializeField] private GameObject chestIndicatorPrefab;
        private EntityManager entityManager;
        private GameObject chestPrefab;
        private GameObject chestColliderContainer;
        /// <summary>
        /// Converted chest prefab entity that every chest is cloned from; Entity.Null when the
        /// manifest yields no chest prefab.
        /// </summary>
        private Entity chestEntity;
        
        /// <summary>
        /// Maps each spawned chest entity to its ChestData, whose collider GameObject follows the
        /// entity; created in Initialize, so it is null before that runs.
        /// </summary>
        private Dictionary<Entity, ChestData> chestData;
        private int chestID = 0;
        /// <summary>
        /// Circles (centre plus radius) that new chests must not overlap; filled through
        /// AddPositionToAvoidCorrupt and emptied by HandleOnClearMap.
        /// </summary>
        private List<PositionHadPlacedProp> positionCantSpawn = new();
        private float currentChestHealth;
        /// <summary>
        /// Counts chests spawned since the last clear; SpawnChest increments it, HandleOnClearMap
        /// resets it, and the public setter lets other code change it.
        /// </summary>
        private int currentNumberChest;
        public Dictionary<Entity, ChestData> ChestData => chestData;
        public int CurrentNumberChest
        {
            get => currentNumberChest; 
            set => currentNumberChest = value;
        }

        public List<PositionHadPlacedProp> PositionCantSpawn => positionCantSpawn;
        public bool Initialized { get; private set; }
        
        private BlobAssetStore _blobAssetStore;

        /// <summary>
        /// If the ECS world already exists, initialize now; otherwise Initialize is subscribed to
        /// the world-created event, and until it runs Initialized stays false so Update does
        /// nothing.
        /// </summary>
        private void Awake()
        {
            if (!this.Initialized)
            {
                if (TAGameManager.Instance.IsECSWorldInitialized)
                {
                    this.Initialize();
                    return;
                }
                TAGameManager.Instance.eventEcsWorldCreated += this.Initialize;
            }
        }

        private void Initialize()
        {
            // The chest prefab comes from this manifest; if it has none, chestPrefab stays null
            // and both spawn methods return early.
            _entityPropManifest = Resources.Load<EntityPropManifest>("Manifests/EntityPropManifest");

            _gameStateProvider = CoreLifetimeScope.SharedContainer.Resolve<IGameStateProvider>();
            _entityPropProvider = CoreLifetimeScope.SharedContainer.Resolve<IEntityPropProvider>();
            _entityPropProvider.Initialize();

            _levelSpawner = CoreLifetimeScope.SharedContainer.Resolve<ILevelSpawner>();
            _mapGenerator = CoreLifetimeScope.SharedContainer.Resolve<IMapGenerator>();
            _mapGeneratorV2 = CoreLifetimeScope.SharedContainer.Resolve<IMapGeneratorV2>();
            
            chestPrefab = _entityPropManifest.GetPrefab(EntityPropID.CHEST_PROP);

            gameConfig = _gameStateProvider.GameConfig;
            chestData = new Dictionary<Entity, ChestData>();
            entityManager = World.DefaultGameObjectInjectionWorld.EntityManager;
            // ConvertEntity turns the prefab into an entity prefab once, and StatusEffectComponent
            // is added to that prefab so every chest cloned from it carries the component.
            chestEntity = chestPrefab != null ? _entityPropProvider.ConvertEntity(chestPrefab) : Entity.Null;

            if (chestEntity != Entity.Null)
            {
                entityManager.AddComponent<StatusEffectComponent>(chestEntity);
            }

            this.Initialized = true;
        }

        private void OnDestroy()
        {
            chestData.Clear();
        }

        private void Update()
        {
            if (!Initialized)
            {
                return;
            }

            // Colliders are synced only while the game state machine reports StateID.None.
            if ((GameStateMachine.Instance.CurrentStateID != StateID.None))
                return;
            UpdateChestCollider();
        }
        
        /// <summary>
        /// The entry is appended unless the list's Contains reports an equal one already present;
        /// the name only labels the entry and plays no part in CanSpawn.
        /// </summary>
        public void AddPositionToAvoidCorrupt(Vector3 position, float radius, string name = " ")
        {
            PositionHadPlacedProp temp = new PositionHadPlacedProp()
            {
                position = position,
                radius = radius,
                propName = name,
            };
            if(!positionCantSpawn.Contains(temp))
                positionCantSpawn.Add(temp);
        }
        
        /// <summary>
        /// Blocked only when the centre distance is strictly less than the sum of the radii, so
        /// circles that just touch are allowed. Example: radius 2 against a stored radius 2.5 at
        /// distance 4.5 gives 4.5 &lt; 4.5, false, so the spot is allowed.
        /// </summary>
        public bool CanSpawn(Vector3 position, float radius)
        {
            foreach (var pos in positionCantSpawn)
            {
                if (Vector3.Distance(position, pos.position) < radius + pos.radius)
                {
                    return false;
                }
            }
            return true;
        }
        
        /// <summary>
        /// Same test, but it also reports the centre of the first blocking entry; corruptPosition
        /// stays Vector3.zero when spawning is allowed.
        /// </summary>
        public bool CanSpawn(Vector3 position, float radius, out Vector3 corruptPosition)
        {
            corruptPosition = Vector3.zero;
            foreach (var pos in positionCantSpawn)
            {
                if (Vector3.Distance(position, pos.position) < radius + pos.radius)
                {
                    corruptPosition = pos.position;
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// mapLayout holds the room's minimum x and z in x and y and its width and depth in z and
        /// w. A null key falls back to the active generator's map object, which is the parent for
        /// the collider container and, for the older generator, the key into RoomsDataDict.
        /// </summary>
        public void SpawnChestInMainRoom(int numbers, Vector4 mapLayout, GameObject key = null)
        {
            if (chestPrefab == null)
                return;
            
            if (key == null)
            {
                if (_levelSpawner.UseMapGeneratorV2)
                {
                    key = _mapGeneratorV2.MapTransform.gameObject;
                }
                else
                {
                    key = _mapGenerator.MainMapObject;
                }
            }

            
            // The container is created once, under the first key used, and is reused on later
            // calls.
            if (chestColliderContainer == null)
            {
                chestColliderContainer = new GameObject("Chest Collider Container");
                chestColliderContainer.transform.SetParent(key.transform);
            }
            
            for (int i = 0; i < numbers; i++)
            {
                // Candidates are drawn 4 units inside each wall. Example: layout (0, 0, 20, 30)
                // gives x in [4, 16] and z in [4, 26]; the rotation is random only about the
                // vertical axis.
                Vector3 spawnPosition = new Vector3(UnityEngine.Random.Range(mapLayout.x + 4, mapLayout.x + mapLayout.z - 4), 0,
                    UnityEngine.Random.Range(mapLayout.y + 4, mapLayout.y + mapLayout.w - 4));
                Quaternion spawnRotation = Quaternion.Euler(0, UnityEngine.Random.Range(0f, 360f), 0);
                // With the V2 generator no room point list is passed, so only the room bounds and
                // the blocked circles are checked; otherwise points within 2.5 units of earlier
                // placements in that room also make the spot invalid.
                int index = 0;
                // Invalid spots are nudged 1 unit per step toward the room centre, or toward the
                // (x+width, y) corner when the spot is blocked near the room centre. After 101
                // steps the last position is used even if it is still invalid.
                while (!IsInRangeRoom(spawnPosition, mapLayout) || 
                       IsCorruptWithOtherPiece(spawnPosition, 2.5f,  _levelSpawner.UseMapGeneratorV2 ? null : _mapGenerator.RoomsDataDict[key].listPositionRandomInRoom) ||
                       !CanSpawn(spawnPosition, 2f))
                {
                    index++;
                    // The room centre (x + width / 2, y + depth / 2) is written as (2x + width) /
                    // 2. Example: layout (0, 0, 20, 30) gives centre (10, 15), and a candidate at
                    // (16, 0, 26) moves one unit along the normalized direction toward it.
                    Vector3 dir = Vector3.Normalize(new Vector3((2 * mapLayout.x + mapLayout.z) / 2, 0, (2 * mapLayout.y + mapLayout.w) / 2) - spawnPosition);
                    if (!CanSpawn(spawnPosition, 2f) && IsInMiddleMap(spawnPosition, mapLayout))
                    {
                        dir = Vector3.Normalize(new Vector3(mapLayout.x + mapLayout.z, 0, mapLayout.y) - spawnPosition);
                    }
                    spawnPosition += dir;
                    if (index > 100)
                    {
                        break;
                    }
                }
                // The search works at y = 0, so distances to the blocked circles are measured at
                // ground level; the drop height is applied only after a spot is chosen.
                spawnPosition.y = offsetYSpawnChest;
                if (!_levelSpawner.UseMapGeneratorV2)
                {
                    // Recording the chosen point lets later placements in the same room test
                    // against it through IsCorruptWithOtherPiece.
                    _mapGenerator.RoomsDataDict[key].listPositionRandomInRoom.Add(spawnPosition);
                }
                SpawnChest(spawnPosition, spawnRotation);
            }
        }

        private bool IsInMiddleMap(Vector3 position, Vector4 mapLayout)
        {
            if (Vector3.Distance(new Vector3((2 * mapLayout.x + mapLayout.z) / 2, 0,(2 * mapLayout.y + mapLayout.w) / 2), position) <= 8)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The gravity factor is read from the chest prefab entity before anything is created, so
        /// the indicator timer uses it; the incoming y is always replaced with offsetYSpawnChest.
        /// </summary>
        public void SpawnChest(Vector3 position, Quaternion rotation)
        {
            if (chestPrefab == null)
                return;

            var gravityFactor = entityManager.GetComponentData<PhysicsGravityFactor>(chestEntity);
            
            SpawnChestIndicator(position, gravityFactor.Value);
            position = new Vector3(position.x, offsetYSpawnChest, position.z);
            int level = 0;

            var entity = entityManager.Instantiate(chestEntity);
            entityManager.SetComponentData(entity, new Translation() { Value = position });
            entityManager.SetComponentData(entity, new Rotation() { Value = rotation });
            // The prefab's local scale is applied as NonUniformScale, and any CompositeScale left
            // from conversion is removed so only the scale just added remains.
            entityManager.AddComponentData(entity, new NonUniformScale() { Value = chestPrefab.transform.localScale });
            
            if (entityManager.HasComponent<CompositeScale>(entity))
            {
                entityManager.RemoveComponent<CompositeScale>(entity);
            }
            
            // Hit points grow linearly with the level: (level + 1) * x + y from chestHealthConfig.
            // Example: level 2 with config (10, 5) gives 3 * 10 + 5 = 35.
            currentChestHealth = ((_levelSpawner.CurrentLevelData.level + 1) * gameConfig.chestHealthConfig.x) + gameConfig.chestHealthConfig.y;
                
            BreakablePropComponent chestComponent =  entityManager.GetComponentData<BreakablePropComponent>(entity);
            chestComponent.hp = currentChestHealth;
            // level is a fixed local, so parameters.x is always set to 0 here.
            chestComponent.parameters.x = level;
            entityManager.SetComponentData(entity, chestComponent);
            
            // The collider is parented under the active generator's map root and placed at the
            // raised spawn pose; UpdateChestCollider then keeps it on the entity each frame.
            var collider = GameObject.Instantiate(
                chestColliderPrefab, 
                _levelSpawner.UseMapGeneratorV2 ? _mapGeneratorV2.MapTransform : _mapGenerator.MainMapObject.transform);
            collider.transform.position = position;
            collider.transform.rotation = rotation;
            
            chestData.Add(entity, new ChestData() {chestCollider = collider, hadDistorted = false});
            currentNumberChest++;
            // The event fires last, after the entity, its dictionary entry and the count are all
            // in place.
            OnChestSpawned?.Invoke(entity);
        }

        /// <summary>
        /// The indicator is converted from its prefab on every call and placed at ground height
        /// with identity rotation. Its timer is height / (9.8 * gravity factor); example: height 10
        /// with factor 1 gives about 1.02 seconds. Removing PhysicsCollider keeps it out of physics
        /// collisions.
        /// </summary>
        private void SpawnChestIndicator(Vector3 position, float gravityFactor)
        {
            Vector3 spawnPosition = new Vector3(position.x, offsetYSpawnChestIndicator, position.z);
            var entityPrefab = _entityPropProvider.ConvertEntity(chestIndicatorPrefab);
            var entity = entityManager.Instantiate(entityPrefab);
            entityManager.SetComponentData(entity, new Translation() { Value = spawnPosition });
            entityManager.SetComponentData(entity, new Rotation() { Value = Quaternion.identity });
            // LocalToWorld is written directly too, so the entity has the right matrix before the
            // transform systems next update it.
            entityManager.SetComponentData(entity, new LocalToWorld() { Value = float4x4.TRS(spawnPosition, quaternion.identity, chestIndicatorPrefab.transform.localScale)});
            
            IndicatorComponent chestComponent = entityManager.GetComponentData<IndicatorComponent>(entity);
            chestComponent.time = offsetYSpawnChest / (9.8f * gravityFactor);
            entityManager.SetComponentData(entity, chestComponent);
            entityManager.RemoveComponent<PhysicsCollider>(entity);
        }

        /// <summary>
        /// Entities that no longer exist are skipped but keep their dictionary entries until
        /// HandleOnClearMap; entries whose collider has been destroyed are skipped as well.
        /// </summary>
        private void UpdateChestCollider()
        {
            if (chestData.Count > 0)
            {
                foreach (KeyValuePair<Entity, ChestData> kvp in chestData)
                {
                    if (entityManager.Exists(kvp.Key))
                    {
                        if (kvp.Value.chestCollider == null)
                            continue;
                        Vector3 position = entityManager.GetComponentData<Translation>(kvp.Key).Value;
                        Quaternion rotation = entityManager.GetComponentData<Rotation>(kvp.Key).Value;
                        chestData[kvp.Key].chestCollider.transform.position = position;
                        chestData[kvp.Key].chestCollider.transform.rotation = rotation;
                    }
                }
            }
        }

        /// <summary>
        /// Inclusive bounds 4 units in from each edge, matching the random range used in
        /// SpawnChestInMainRoom.
        /// </summary>
        private bool IsInRangeRoom(Vector3 position, Vector4 mapLayout)
        {
            return position.x >= mapLayout.x + 4 && position.z >= mapLayout.y + 4 &&
                   position.x <= mapLayout.x + mapLayout.z - 4 && position.z <= mapLayout.y + mapLayout.w - 4;
        }
        
        /// <summary>
        /// Unlike CanSpawn this uses &lt;=, so a point exactly at the radius counts as overlapping;
        /// a null or empty list means no conflict.
        /// </summary>
        private bool IsCorruptWithOtherPiece(Vector3 position, float radius, List<Vector3> listRandomPositionInRoom)
        {
            if(listRandomPositionInRoom == null || listRandomPositionInRoom.Count == 0)
                return false;
            foreach (var pos in listRandomPositionInRoom)
            {
                if (Vector3.Distance(pos, position) <= radius)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Destroys each tracked collider and chest entity, then resets the count, the dictionary
        /// and the blocked circles; the prefab entity is kept for later spawns.
        /// </summary>
        public void HandleOnClearMap()
        {
            if (chestData.Count > 0)
            {
                foreach (KeyValuePair<Entity, ChestData> kvp in chestData)
                {
                    Destroy(kvp.Value.chestCollider);
                    entityManager.DestroyEntity(kvp.Key);
                }
            }
            currentNumberChest = 0;
            chestData.Clear();
            positionCantSpawn.Clear();
        }

        /// <summary>
        /// Raised with the new chest entity at the end of each SpawnChest that gets past the
        /// null-prefab check.
        /// </summary>
        public event Action<Entity> OnChestSpawned;
    }
}
