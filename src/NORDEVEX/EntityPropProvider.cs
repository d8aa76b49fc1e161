/*
 * Converts prefab GameObject hierarchies into entities of the default world through
 * GameObjectConversionUtility, and caches the results by prefab and by prop ID. All caches and the
 * shared BlobAssetStore belong to one world. When the default world changes, the next Initialize
 * or conversion clears them and builds a new store, so entities from an old world are not handed
 * out. Prop and status indicator lookups run Initialize lazily on first use.
 */
using System.Collections.Generic;
using Unity.Entities;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// Converts GameObject prefabs into prefab entities of the default world, once per prefab.
    /// Managed conversions are tracked apart and destroyed by ClearManagedEntities.
    /// </summary>
    public class EntityPropProvider : MonoBehaviour, IEntityPropProvider
    {
        public static EntityPropProvider Instance { get; private set; }

        [SerializeField] private List<StatusIndicatorEntityInfo> statusIndicators = new List<StatusIndicatorEntityInfo>();

        private readonly Dictionary<GameObject, Entity> _convertedEntities = new Dictionary<GameObject, Entity>();
        private readonly Dictionary<GameObject, Entity> _managedEntities = new Dictionary<GameObject, Entity>();
        private readonly Dictionary<EntityPropID, Entity> _convertedProps = new Dictionary<EntityPropID, Entity>();
        private readonly List<ConvertedStatusIndicator> _convertedStatusIndicators = new List<ConvertedStatusIndicator>();

        private EntityPropManifest _entityPropManifest;
        private BlobAssetStore _blobAssetStore;
        private World _world;
        private bool _initialized;

        private void Awake()
        {
            // Several providers may sit in the scene; the one named GLOBAL_ is the shared one.
            if (Instance == null || name.StartsWith("GLOBAL_"))
            {
                Instance = this;
            }
        }

        private void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }

            // Releases the native memory of the store that ResetCache built; the cached entities
            // are not destroyed here.
            _blobAssetStore?.Dispose();
            _blobAssetStore = null;
        }

        /// <summary>
        /// Converts every prop of the EntityPropManifest and the status indicators. Later calls do
        /// nothing unless the world changed.
        /// </summary>
        public void Initialize()
        {
            var world = World.DefaultGameObjectInjectionWorld;
            // Repeated calls in the same world do nothing; a new world rebuilds every cache.
            if (_initialized && _world == world)
            {
                return;
            }

            // Runs before any conversion, so the new BlobAssetStore and _world are already in
            // place when Convert checks them.
            ResetCache(world);
            _initialized = true;

            _entityPropManifest = Resources.Load<EntityPropManifest>("Manifests/EntityPropManifest");
            if (_entityPropManifest != null && _entityPropManifest.props != null)
            {
                foreach (var prop in _entityPropManifest.props)
                {
                    // Props without a prefab are skipped, and the first entry for a repeated
                    // propID wins.
                    if (prop.prefab == null || _convertedProps.ContainsKey(prop.propID))
                    {
                        continue;
                    }

                    _convertedProps[prop.propID] = ConvertEntity(prop.prefab);
                }
            }

            foreach (var indicator in statusIndicators)
            {
                // A missing prefab variant converts to Entity.Null, so each of the three entity
                // fields may be null on its own.
                _convertedStatusIndicators.Add(new ConvertedStatusIndicator
                {
                    statusID = indicator.statusID,
                    entityPrefab = ConvertEntity(indicator.indicatorPrefab),
                    entityPrefabLowQuality = ConvertEntity(indicator.indicatorPrefabLowQuality),
                    additionalEntityPrefab = ConvertEntity(indicator.indicatorPrefabAdditional)
                });
            }
        }

        private void ResetCache(World world)
        {
            _convertedEntities.Clear();
            _managedEntities.Clear();
            _convertedProps.Clear();
            _convertedStatusIndicators.Clear();
            _blobAssetStore?.Dispose();
            _blobAssetStore = new BlobAssetStore();
            _world = world;
        }

        private Entity Convert(GameObject entityPrefab)
        {
            var world = World.DefaultGameObjectInjectionWorld;
            // A world change between calls drops every cache and clears _initialized, so the next
            // prop lookup converts the manifest again into the new world.
            if (_world != world || _blobAssetStore == null)
            {
                ResetCache(world);
                _initialized = false;
            }

            var settings = GameObjectConversionSettings.FromWorld(world, _blobAssetStore);
            return GameObjectConversionUtility.ConvertGameObjectHierarchy(entityPrefab, settings);
        }

        public Entity ConvertEntity(GameObject entityPrefab)
        {
            if (entityPrefab == null)
            {
                return Entity.Null;
            }

            // A cached entity is reused only if it was made in the current default world and still
            // exists; otherwise the prefab is converted again and the cache entry replaced.
            if (_world == World.DefaultGameObjectInjectionWorld
                && _convertedEntities.TryGetValue(entityPrefab, out var entity)
                && _world.EntityManager.Exists(entity))
            {
                return entity;
            }

            entity = Convert(entityPrefab);
            _convertedEntities[entityPrefab] = entity;
            return entity;
        }

        /// <summary>
        /// Works like ConvertEntity but with a separate cache, so a prefab converted both ways
        /// yields two entities, and ClearManagedEntities destroys only this one.
        /// </summary>
        public Entity ConvertManagedEntity(GameObject entityPrefab)
        {
            if (entityPrefab == null)
            {
                return Entity.Null;
            }

            if (_world == World.DefaultGameObjectInjectionWorld
                && _managedEntities.TryGetValue(entityPrefab, out var entity)
                && _world.EntityManager.Exists(entity))
            {
                return entity;
            }

            entity = Convert(entityPrefab);
            _managedEntities[entityPrefab] = entity;
            return entity;
        }

        public void ClearManagedEntities()
        {
            // The destruction is skipped when the world no longer exists, but the map is cleared
            // in both cases.
            if (_world != null && _world.IsCreated)
            {
                var entityManager = _world.EntityManager;
                foreach (var entity in _managedEntities.Values)
                {
                    if (entityManager.Exists(entity))
                    {
                        entityManager.DestroyEntity(entity);
                    }
                }
            }

            _managedEntities.Clear();
        }

        public Entity GetConvertedEntityProp(EntityPropID entityPropID)
        {
            if (!_initialized)
            {
                Initialize();
            }

            // Unknown IDs and props without a prefab give Entity.Null.
            return _convertedProps.TryGetValue(entityPropID, out var entity) ? entity : Entity.Null;
        }

        public List<ConvertedStatusIndicator> GetConvertedStatusIndicators()
        {
            if (!_initialized)
            {
                Initialize();
            }

            // Returns the live list rather than a copy; a rebuild clears and refills it.
            return _convertedStatusIndicators;
        }
    }
}
