/*
 * Keeps a registry of spawned pooled GameObjects, entities, hybrids and decals for its owner. Each
 * spawn method wraps the resource, gives it the next uid, adds it to the tracked list and calls
 * Init. Update counts down delayed-clean timers. Cleaning is deferred: AddToClean only queues
 * objects, and LateUpdate frees them and removes them from the tracked list, so the list is never
 * changed while Update iterates it. Tagged helpers build indicators, impacts, projectiles and
 * damage areas on top of the basic spawns, and OnDestroy force-cleans everything.
 */
using System.Collections.Generic;
using System.Linq;
using Sirenix.Utilities;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using VContainer;

namespace NORDEVEX
{
    public class SkillObjectSpawner : MonoBehaviour
    {
        private List<SSObject> _ssObjects;
        private List<SSObject> _toCleans;
        private Dictionary<GameObject, float> _impactDurations;
        /// <summary>
        /// Incremented on each spawn; a hybrid or decal shares its uid with its inner SSGameObject.
        /// </summary>
        private uint idCounter;
        private EntityManager _entityManager;
        private IEntityPropProvider _entityPropProvider;
        /// <summary>
        /// Shared by every hybrid conversion and disposed in OnDestroy after all objects are
        /// cleaned.
        /// </summary>
        protected BlobAssetStore _blobAssetStore;

        public static SkillObjectSpawner Create(MonoBehaviour owner)
        {
            return owner.gameObject.AddComponent<SkillObjectSpawner>();
        }

        private void Awake()
        {
            // Every spawn method depends on these fields, so spawning works only after Awake has
            // run.
            _entityManager = World.DefaultGameObjectInjectionWorld.EntityManager;
            _entityPropProvider = CoreLifetimeScope.SharedContainer.Resolve<IEntityPropProvider>();
            _blobAssetStore = new BlobAssetStore();
            _ssObjects = new List<SSObject>();
            _toCleans = new List<SSObject>();
            _impactDurations = new Dictionary<GameObject, float>();
        }

        private void Update()
        {
            float dt = Time.deltaTime;
            foreach (var ssObject in _ssObjects)
            {
                // An object spawned this frame skips its first countdown. Example: duration 0.5
                // and dt 0.25: the first frame only clears birth, the next two frames bring the
                // timer to 0, and the object is cleaned in that frame's LateUpdate.
                if (ssObject.birth)
                    ssObject.birth = false;
                else if (ssObject.isAutoClean)
                {
                    ssObject.cleanTimer -= dt;
                    if (ssObject.cleanTimer <= 0)
                        AddToClean(ssObject);
                }
            }
        }

        private void LateUpdate()
        {
            // Cleans after every Update has run, so objects queued this frame are freed in the
            // same frame.
            DoCleanList();
        }

        private void OnDestroy()
        {
            // Releases every tracked object, then disposes the blob store.
            CleanAll(true);
            _blobAssetStore.Dispose();
        }

        #region [Spawn]

        public SSGameObject SpawnGameObject(GameObject prefab, Vector3 position, Quaternion rotation)
        {
            var pool = PoolManager.GetPool(prefab);
            // The pooled object is placed at the given pose with no parent.
            var go = pool.RetrieveObject(position, rotation, null);
            var uid = idCounter++;
            var ssObject = new SSGameObject
            {
                uid = uid,
                poolID = pool.ID,
                value = go,
            };
            _ssObjects.Add(ssObject);
            ssObject.Init();
            return ssObject;
        }

        public SSGameObjectHybrid SpawnGameObjectHybrid(GameObject prefab, Vector3 position,
            Quaternion rotation, bool turnOffGameObject = true)
        {
            GameObjectConversionSettings setting =
                GameObjectConversionSettings.FromWorld(World.DefaultGameObjectInjectionWorld, _blobAssetStore);
            var pool = PoolManager.GetPool(prefab);
            var go = pool.RetrieveObject(position, rotation, null);

            var uid = idCounter++;
            // Only the wrapper goes into the tracked list; its Clean frees the inner GameObject
            // and entity together.
            var ssObject = new SSGameObjectHybrid
            {
                uid = uid,
                gameObject = new SSGameObject()
                {
                    uid = uid,
                    poolID = pool.ID,
                    value = go,
                },
                entityObject = new SSEntityObject()
                {
                    entityManager = _entityManager,
                    value = GameObjectConversionUtility.ConvertGameObjectHierarchy(go, setting),
                }
            };
            _ssObjects.Add(ssObject);
            ssObject.Init();

            // The GameObject is turned off after conversion and Init, leaving the entity as the
            // visible copy; it stays pooled until clean.
            if (turnOffGameObject)
                go.SetActive(false);

            return ssObject;
        }

        public SSEntityObject SpawnEntity(Entity entity)
        {
            var uid = idCounter++;
            var ssObject = new SSEntityObject
            {
                uid = uid,
                entityManager = _entityManager,
                value = entity,
            };
            _ssObjects.Add(ssObject);
            ssObject.Init();
            return ssObject;
        }

        public SSEntityObject SpawnEntity(Vector3 position, Quaternion rotation)
        {
            // Created with exactly the components that SetPositionAndRotation writes, so those
            // writes succeed.
            var entity = _entityManager.CreateEntity(
                typeof(Translation),
                typeof(Rotation),
                typeof(LocalToWorld)
            );
            return SpawnEntity(entity)
                .SetPositionAndRotation(position, rotation);
        }

        public SSEntityObject SpawnEntity(GameObject prefab, Vector3 position, Quaternion rotation)
        {
            // The provider turns the prefab into an entity prefab, and Instantiate clones it for
            // this spawn.
            var prefabEntity = _entityPropProvider.ConvertEntity(prefab);
            var entity = _entityManager.Instantiate(prefabEntity);
            return SpawnEntity(entity)
                .SetPositionAndRotation(position, rotation);
        }

        public SSDecalObject SpawnDecal(DecalProjector prefab, Vector3 position, Quaternion rotation)
        {
            // The requested rotation is combined with the prefab's own rotation, so the decal
            // keeps its authored projection direction relative to the given rotation.
            Quaternion prefabRotation = rotation * prefab.transform.rotation;
            var pool = PoolManager.GetPool(prefab.gameObject);
            var go = pool.RetrieveObject(position, prefabRotation, null);
            var decal = go.GetComponentInChildren<DecalProjector>();
            var uid = idCounter++;
            var ssObject = new SSDecalObject
            {
                uid = uid,
                gameObject = new SSGameObject()
                {
                    uid = uid,
                    poolID = pool.ID,
                    value = go,
                },
                decal = decal,
            };
            _ssObjects.Add(ssObject);
            ssObject.Init();
            return ssObject;
        }

        #endregion [Spawn]

        #region [Clean]

        /// <summary>
        /// Only queues; duplicates are allowed because DoCleanList skips objects already marked
        /// clean.
        /// </summary>
        public void AddToClean(SSObject sso)
        {
            _toCleans.Add(sso);
        }

        public void AddToClean(SSObjectTag tagID)
        {
            AddToClean((int)tagID);
        }

        public void AddToClean(int tagID)
        {
            foreach (var ssObject in _ssObjects)
            {
                if (ssObject.tag == tagID)
                    AddToClean(ssObject);
            }
        }

        public void CleanAll(bool force)
        {
            // With force false, the queued objects are freed at the next LateUpdate.
            foreach (var ssObject in _ssObjects)
            {
                AddToClean(ssObject);
            }

            if (force)
                DoCleanList();
        }

        private void DoCleanList()
        {
            foreach (var ssObject in _toCleans)
            {
                // Skips repeats from several AddToClean calls on the same object within one frame.
                if(ssObject.isClean)
                    continue;
                
                ssObject.Clean();
                _ssObjects.Remove(ssObject);
            }

            _toCleans.Clear();
        }

        public List<SSObject> GetSSObjects(int tagID)
        {
            // Returns a new list, so the caller may keep it while objects are later removed.
            return _ssObjects
                .Where(sso => sso.tag == tagID)
                .ToList();
        }

        #endregion [Clean]

        #region [DefinedObjects]

        public SSGameObject SpawnIndicatorGameObject(GameObject prefab, Vector3 position, Quaternion rotation, float duration, float radius)
        {
            // The spawn height is taken from the prefab's own position; the radius multiplies the
            // prefab's local scale, so a prefab scale of 1 and radius 3 give scale 3.
            position.y = prefab.transform.position.y;
            var attackIndicator = SpawnGameObject(prefab, position, rotation)
                .SetTag(SSObjectTag.Indicator)
                .SetDelayClean(duration);
            attackIndicator.value.transform.localScale = prefab.transform.localScale * radius;
            return attackIndicator;
        }

        public SSEntityObject SpawnIndicatorEntity(GameObject prefab, Vector3 position, Quaternion rotation, float duration, float radius, float2 size = default)
        {
            position.y = prefab.transform.position.y;
            var attackIndicator = SpawnEntity(prefab, position, rotation)
                .SetTag(SSObjectTag.Indicator)
                .SetDelayClean(duration);
            // The lambda runs synchronously and captures size and position, so its changes reach
            // the SetPosition call below. If the entity no longer exists, it does not run and the
            // position stays unchanged.
            attackIndicator.SafeSetComponentData((ref AttackIndicatorComponent aic) =>
            {
                if (aic.indicatorType == AttackIndicatorComponent.IndicatorType.Overlap)
                {
                    // For Overlap, the half-length is kept and the entity moves that far forward.
                    // Example: size.x 6 becomes 3, and the position shifts 3 units along the
                    // rotated forward axis.
                    size.x /= 2;
                    position += size.x * (rotation * Vector3.forward);
                }

                aic.radius = radius;
                // Leaves time for the fade. Example: duration 2 and fadeOutDuration 0.5 give 1.5
                // seconds of tracking.
                aic.targetTrackDuration = duration - aic.fadeOutDuration;
                aic.size = size;
            });

            attackIndicator.SetPosition(position);
            return attackIndicator;
        }

        public SSGameObject SpawnImpactGameObject(GameObject prefab, Vector3 position, Quaternion rotation)
        {
            var impactDuration = GetImpactDuration(prefab);
            return SpawnGameObject(prefab, position, rotation)
                .SetTag(SSObjectTag.Impact)
                .SetDelayClean(impactDuration);
        }

        public SSEntityObject SpawnImpactEntity(GameObject prefab, Vector3 position, Quaternion rotation)
        {
            var impactDuration = GetImpactDuration(prefab);
            return SpawnEntity(prefab, position, rotation)
                .SetTag(SSObjectTag.Impact)
                .SetDelayClean(impactDuration);
        }

        public SSGameObject SpawnProjectileGameObject(GameObject prefab, Vector3 position, Quaternion rotation)
        {
            // Projectiles get no delayed clean; they stay until queued directly or by tag.
            return SpawnGameObject(prefab, position, rotation).SetTag(SSObjectTag.Projectile);
        }

        public SSEntityObject SpawnProjectileEntity(GameObject prefab, Vector3 position, Quaternion rotation)
        {
            return SpawnEntity(prefab, position, rotation).SetTag(SSObjectTag.Projectile);
        }

		#endregion [DefinedObjects]
		
		#region Damage

        public SSEntityObject SpawnDamageHeroAreaEntity(DamageHeroAreaData data)
        {
            var area = SpawnEntity(data.location, Quaternion.identity)
                .SetTag(SSObjectTag.DamageHeroArea)
                .SetDelayClean(data.duration);

            // The component is added first because the entity is created with transform components
            // only.
            _entityManager.AddComponent(area.value, typeof(EnemyProjectileComponent));
            _entityManager.SetComponentData(area.value, new EnemyProjectileComponent()
            {
                damage = data.damage,
                oneShot = data.isOneShot,
                radius = data.radius,
                damageShape = DamageShape.SPHERE
            });
            return area;
        }
		#endregion
				
		private float GetImpactDuration(GameObject impactPrefab)
		{
			// Each prefab's duration is cached, so GetComponent runs once per prefab.
			if(_impactDurations.TryGetValue(impactPrefab, out float impactDuration))
				return impactDuration;

			ParticleSystem impactParticle = impactPrefab.GetComponent<ParticleSystem>();
			// Uses the particle system's main duration, or 1 second when the prefab has no
			// ParticleSystem.
			impactDuration = impactParticle != null ? impactParticle.main.duration : 1.0f;
			_impactDurations[impactPrefab] = impactDuration;
			return impactDuration;
		}
    }
}
