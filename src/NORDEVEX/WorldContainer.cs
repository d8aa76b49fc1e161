using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Collections;
using Unity.Entities;
using Unity.Transforms;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// Owns the game's side of the ECS world. InitWorld runs from TAGameManager.Awake, after the
    /// VContainer scope is built, so the systems can resolve their services: it creates every
    /// system in the default world, resolves them, fills the enemy tables and converts the enemy
    /// prefabs. Enable/DisableSystems switch the resolvable systems on and off around a run.
    /// </summary>
    public class WorldContainer : IDisposable
    {
        private readonly GameConfig _gameConfig;
        private readonly EnemyManifest _enemyManifest;
        private readonly AssetService _assetService;

        private World _world;
        private BlobAssetStore _blobAssetStore;
        private readonly List<BlobAssetReference<AbilityDynamicCollectionInfo>> _abilityBlobs =
            new List<BlobAssetReference<AbilityDynamicCollectionInfo>>();
        private bool _isInitialized;
        private bool _enableSystem;

        public Dictionary<EnemyID, EnemyData> enemiesDataDict = new Dictionary<EnemyID, EnemyData>();
        public Dictionary<EnemyID, Entity> enemiesEntityDict = new Dictionary<EnemyID, Entity>();

        public event Action eventEcsWorldCreated;
        public event Action OnEntityCleaned;

        public bool IsECSWorldInitialized => _isInitialized;
        public bool EnableSystem => _enableSystem;
        public World World => _world;

        public WorldContainer(GameConfig gameConfig, EnemyManifest enemyManifest, AssetService assetService)
        {
            _gameConfig = gameConfig;
            _enemyManifest = enemyManifest;
            _assetService = assetService;
        }

        public void InitWorld()
        {
            _world = World.DefaultGameObjectInjectionWorld;
            _blobAssetStore = new BlobAssetStore();

            DefaultWorldInitialization.AddSystemsToRootLevelSystemGroups(_world,
                DefaultWorldInitialization.GetAllSystems(WorldSystemFilterFlags.Default));

            EnableSystems();

            BuildEnemyPrefabs();
            BuildAbilityCollections();
            BuildAbilitySpawnItems();

            _isInitialized = true;
            Debug.Log($"ECS world ready: {_world.Systems.Count} systems, {enemiesEntityDict.Count} enemy prefabs");
            eventEcsWorldCreated?.Invoke();
        }

        private IEnumerable<ComponentSystemBase> ResolvableSystems()
        {
            return _world.Systems.Where(system => system is IDynamicResolveSystem).ToList();
        }

        public void EnableSystems()
        {
            foreach (var system in ResolvableSystems())
            {
                ((IDynamicResolveSystem)system).Resolve();
                system.Enabled = true;
            }

            _enableSystem = true;
        }

        public void DisableSystems()
        {
            foreach (var system in ResolvableSystems())
            {
                system.Enabled = false;
                ((IDynamicResolveSystem)system).UnResolve();
            }

            _enableSystem = false;
        }

        /// <summary>
        /// Every enemy of the manifest is listed; those whose prefab the asset service loaded are
        /// converted once into prefab entities that spawners instantiate, with the enemy's
        /// animation states when it has some.
        /// </summary>
        private void BuildEnemyPrefabs()
        {
            var settings = GameObjectConversionSettings.FromWorld(_world, _blobAssetStore);
            foreach (var enemyData in _enemyManifest.list)
            {
                if (enemyData == null) continue;

                enemiesDataDict[enemyData.enemyID] = enemyData;

                if (_assetService != null && _assetService.TryGetEnemyPrefab(enemyData.enemyID, out var prefab))
                {
                    var entity = GameObjectConversionUtility.ConvertGameObjectHierarchy(prefab, settings);
                    enemiesEntityDict[enemyData.enemyID] = entity;
                    if (enemyData.animationData != null && _world.EntityManager.HasComponent<AnimationDataComponent>(entity))
                        _world.EntityManager.SetComponentData(entity, new AnimationDataComponent
                        {
                            animationDataRef = _world.GetExistingSystem<AnimatorSystem>().GetAnimationDataDescription(enemyData.enemyID)
                        });
                }
            }
        }

        /// <summary>
        /// Fills UnitAbilitySystem's collection maps from Manifests/AbilityCollectionManifest,
        /// keyed by collection id. The manifest's chances run from 0 to 1, the system's from 0 to
        /// 100.
        /// </summary>
        private void BuildAbilityCollections()
        {
            var unitAbilitySystem = _world.GetExistingSystem<UnitAbilitySystem>();
            var manifest = Resources.Load<AbilityCollectionManifest>("Manifests/AbilityCollectionManifest");
            if (unitAbilitySystem == null || manifest == null || manifest.list == null) return;

            foreach (var item in manifest.list)
            {
                var key = (int)item.collectionID;
                var info = item.abilityInfo;
                var dynamicItems = item.dynamicAbilityInfo ?? new List<abilityDynamicCollectionItem>();
                info.hasDynamicCollection = dynamicItems.Count > 0;
                unitAbilitySystem.abilityCollectionHashMap[key] = info;

                if (!info.hasDynamicCollection) continue;

                var builder = new BlobBuilder(Allocator.Temp);
                ref var root = ref builder.ConstructRoot<AbilityDynamicCollectionInfo>();
                root.count = dynamicItems.Count;
                var array = builder.Allocate(ref root.dynamicAbilityInfo, dynamicItems.Count);
                for (var i = 0; i < dynamicItems.Count; i++)
                {
                    array[i] = new AbilityDynamicItemInfo
                    {
                        activeChance = dynamicItems[i].activeChance * 100f,
                        ability = dynamicItems[i].ability
                    };
                }

                var blob = builder.CreateBlobAssetReference<AbilityDynamicCollectionInfo>(Allocator.Persistent);
                builder.Dispose();
                _abilityBlobs.Add(blob);
                unitAbilitySystem.abilityArrayHashMap[key] = blob;
            }
        }

        /// <summary>
        /// Fills UnitAbilitySystem's spawn item and projectile maps from
        /// Manifests/AbilitySpawnItemManifest, keyed by spawn id; a projectile's template is its
        /// converted prefab's EnemyProjectileComponent.
        /// </summary>
        private void BuildAbilitySpawnItems()
        {
            var unitAbilitySystem = _world.GetExistingSystem<UnitAbilitySystem>();
            var manifest = Resources.Load<AbilitySpawnItemManifest>("Manifests/AbilitySpawnItemManifest");
            if (unitAbilitySystem == null || manifest == null || manifest.list == null) return;

            var settings = GameObjectConversionSettings.FromWorld(_world, _blobAssetStore);
            var entityManager = _world.EntityManager;
            foreach (var item in manifest.list)
            {
                var entity = item.prefab != null ? GameObjectConversionUtility.ConvertGameObjectHierarchy(item.prefab, settings) : Entity.Null;
                unitAbilitySystem.itemHashMap[(int)item.spawnID] = new SpawnAbilityItemInfo { entity = entity, spawnInfo = item.spawnInfo };
                if (entity != Entity.Null && entityManager.HasComponent<EnemyProjectileComponent>(entity))
                    unitAbilitySystem.projectileHashMap[(int)item.spawnID] = entityManager.GetComponentData<EnemyProjectileComponent>(entity);
            }
        }

        /// <summary>
        /// Removes every placed entity of the run (anything with a Translation that is not a
        /// prefab), so the enemy and prop prefabs stay for the next run.
        /// </summary>
        public void QueueCleanEntities()
        {
            if (_world == null || !_world.IsCreated) return;

            var entityManager = _world.EntityManager;
            var query = entityManager.CreateEntityQuery(new EntityQueryDesc
            {
                All = new ComponentType[] { typeof(Translation) },
                Options = EntityQueryOptions.IncludeDisabled
            });
            entityManager.DestroyEntity(query);

            OnEntityCleaned?.Invoke();
        }

        public void Dispose()
        {
            foreach (var blob in _abilityBlobs)
            {
                if (blob.IsCreated) blob.Dispose();
            }

            _abilityBlobs.Clear();
            _blobAssetStore?.Dispose();
            _blobAssetStore = null;
            enemiesDataDict.Clear();
            enemiesEntityDict.Clear();
            _isInitialized = false;
        }
    }
}
