/*
 * Turns each fireball hit, or each projectile that leaves its range, into an explosion followed by
 * a burning patch on the ground. HandleExplosion spawns a short-lived damage entity, a pooled
 * explosion effect and a sound. It then queues a delayed action that spawns a fire effect and,
 * only when that effect is placed, a multi-hit fire damage entity. Update ticks the fires and the
 * delayed actions, stops and pools expired fires, and starts or stops one looping fire sound
 * through static state shared by all instances. Setup must run before any hit, because it builds
 * the per-rarity circle meshes that the fire shapes use; Shutdown undoes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using UnityEngine;
using UnityEngine.Serialization;
using VContainer;

namespace NORDEVEX
{
    public class StaffOfFireballBehavior : RangedWeaponBehavior
    {
        [SerializeField] protected bool debug = false;
        [SerializeField] private AudioBundle explosionAudioBundle;
        [SerializeField] private GameObject explosionPrefab;
        [SerializeField] private GameObject castingEntityPrefab;
        [SerializeField] private GameObject firePrefab;
        [SerializeField] private float damageExplosionScale = 1.5f;
        [SerializeField] private float lifeTimeExplosion = 0.25f;
        [SerializeField] private float pinYExplosionPositionEntity = 0.85f; // Y position z if 3D
        [SerializeField] private float pinYPositionExplosionFX = 1.25f; // Y position z if 3D
        [SerializeField] private float pinYFirePositionFX = 0.1f; // Y position z if 3D
        [SerializeField] private float scaleExplosionFxMatchingEntity = 1f;
        [SerializeField] private float explosionFXDuration = 0.9f;
        [SerializeField] private float scaleEntityExplosion = 1f;
        [SerializeField] private float scaleDamageFirePerSecond = .28f;
        [SerializeField] private float multiHitAtkDuration = 0.25f;
        [SerializeField] private float delayedFireToPool = 1f;
        /// <summary>
        /// Radius range mapped to 0..1 before fireEmissionCurve is sampled; Mathf.InverseLerp
        /// clamps radii outside it to the ends.
        /// </summary>
        [SerializeField] private Vector2 rangeAoe = new Vector2(.5f, 3f);
        [SerializeField] private AnimationCurve fireEmissionCurve;
        [SerializeField, Range(1, 12)] private int meshFireResolution = 4; // Aka subdivisions
        /// <summary>
        /// Triangle-index count at which a fire mesh gets full emission; meshes with fewer indices,
        /// such as ones cut at the level edge, scale emission down in proportion.
        /// </summary>
        [SerializeField] private int defaultTris = 288;
        /// <summary>
        /// One divisor per child particle system, read by index in ConfigVFXFire, so it needs at
        /// least as many entries as the fire prefab has particle systems.
        /// </summary>
        [SerializeField] private List<float> rateOverTimeParticleFire;
        [SerializeField] private bool entityPosition = true;
        [SerializeField] private float delaySpawnFire = 0.1f;
        [SerializeField] private float pinYFirePositionEntity = 0f; // Y position z if 3D
        [FormerlySerializedAs("procConfiguration")]
        [SerializeField] private ProcConfiguration fireProcConfiguration;
        [SerializeField] private float fadeInFireSFX = 0.2f;
        [SerializeField] private float fadeOutFireSFX = 0.2f;
        [Inject] protected IEntityPropProvider _entityPropProvider;
        [Inject] protected ISoundPlayer _soundPlayer;
        [Inject] private IWeaponStatProvider _weaponStatProvider;
        [Inject] private ILevelLayoutProvider _levelLayoutProvider;
        private TaskMasterSystem taskMasterSystem;
        private Entity attackEntity;
        private bool _extracted;
        private float _extractedDuration;
        private float scaleFX;
        private EntityManager entityManager;
        /// <summary>
        /// Static, so only the first Setup after a Shutdown subscribes HandleFireSFXState and
        /// resets the shared fire-sound flags.
        /// </summary>
        private static bool initialized = false;
        /// <summary>
        /// Live fires of this instance in spawn order; SpawnFireEntity writes its entity into the
        /// last entry.
        /// </summary>
        private List<FireVFXData> fireOfStaff = new List<FireVFXData>();
        private List<DelayAction> _delayActions = new List<DelayAction>();
        private static ColliderCachetor _colliderCachetor = new ColliderCachetor();
        /// <summary>
        /// Static cache of uncut circle meshes, keyed by item instance ID and then by rarity;
        /// IsCachedMesh checks it so these meshes are not destroyed when a particle shape swaps
        /// meshes.
        /// </summary>
        private static Dictionary<int, Dictionary<ItemRarity, Mesh>> cachedMeshFireVFX = new Dictionary<int, Dictionary<ItemRarity, Mesh>>(20);
        /// <summary>
        /// Number of burning fires across all instances; the looping fire sound plays while it is
        /// above zero.
        /// </summary>
        private static int fireCount = 0;
        private static bool isPlayingFireSFX = false;
        private static bool isStopingFireSFX = false;
        private static int idFireSFX;
        /// <summary>
        /// Kept so Shutdown can unsubscribe the same delegate; it is non-null only on the instance
        /// that subscribed.
        /// </summary>
        private Action<NORDEVEX.FSM.StateID, NORDEVEX.FSM.StateID> OnHandleFireSFX;
        private int instancedItemID;

        /// <summary>
        /// Per-fire state: lifetime counts down while the fire burns, then timeToPool counts down
        /// while the non-looping particles finish, after which the object is pooled and the entity
        /// destroyed.
        /// </summary>
        private class FireVFXData
        {
            public float lifetime;
            public GameObject fireObj;
            public ParticleSystem[] pss;
            public Entity entity;
            public bool triggerDelayedFireToPool;
            public float timeToPool;
        }

        /// <summary>
        /// Result of fitting the fire mesh to the level: IsCut is true when slicing made a new
        /// mesh, and IsWithinLevelLayout decides whether the fire is spawned at all.
        /// </summary>
        private class FireMeshData
        {
            public bool IsWithinLevelLayout { get; }
            public bool IsCut { get; }
            public Mesh Mesh { get; }
            public FireMeshData(Mesh mesh, bool isCut, bool isWithinLevelLayout)
            {
                IsCut = isCut;
                Mesh = mesh;
                IsWithinLevelLayout = isWithinLevelLayout;
            }
        }

        /// <summary>
        /// Builds the shared explosion and fire entity prototype from castingEntityPrefab, hooks
        /// out-of-range projectile cleanup, and fills the mesh cache with one circle per rarity
        /// sized by that rarity's area of effect. scaleFX folds in the prefab's x scale: with
        /// scaleExplosionFxMatchingEntity 1 and a prefab x scale of 2, an explosion of radius 1.5
        /// shows at scale 3.
        /// </summary>
        public override void Setup(StandardRangedWeapon rangedWeaponBehavior)
        {
            base.Setup(rangedWeaponBehavior);
            attackEntity = _entityPropProvider.ConvertEntity(castingEntityPrefab);
            scaleFX = scaleExplosionFxMatchingEntity * castingEntityPrefab.transform.localScale.x;
            entityManager = World.DefaultGameObjectInjectionWorld.EntityManager;
            var projectileSystem = World.DefaultGameObjectInjectionWorld.GetOrCreateSystem<ProjectileSystem>();
            if (projectileSystem != null)
            {
                projectileSystem.OnCleanDistanceEvent += HandleOutOfRangeExplosion;
            }
            _levelLayoutProvider = CoreLifetimeScope.SharedContainer.Resolve<ILevelLayoutProvider>();
            // Cached meshes fire
            var sp = rangedWeapon.WeaponStatProvider;
            var wd = rangedWeapon.WeaponData;
            var rarityItems = Enum.GetValues(typeof(ItemRarity)).Cast<ItemRarity>();
            var meshesDict = new Dictionary<ItemRarity, Mesh>();
            // Every ItemRarity value gets its own mesh, so later lookups by any rarity succeed
            // while this instance ID stays cached.
            foreach (var itemRarity in rarityItems)
            {
                var aoeRadius = sp.GetWeaponAreaOfEffect(wd, itemRarity, rangedWeapon.InstancedItem);
                meshesDict[itemRarity] = MeshCircleUtilities.Generate(aoeRadius, meshFireResolution);
            }
            instancedItemID = rangedWeapon.InstancedItem.InstanceID;
            // Assigning by key replaces any earlier entry for the same instance ID.
            cachedMeshFireVFX[instancedItemID] = meshesDict;
            // Fire SFX flag trigger
            if (!initialized)
            {
                initialized = true;
                OnHandleFireSFX = HandleFireSFXState;
                NORDEVEX.FSM.GameStateMachine.Instance.onStateExit += OnHandleFireSFX;
                fireCount = 0;
                isPlayingFireSFX = false;
                isStopingFireSFX = false;
            }
            taskMasterSystem = World.DefaultGameObjectInjectionWorld.GetExistingSystem<TaskMasterSystem>();
        }
        
        /// <summary>
        /// Runs on every game state exit. While the fire sound is playing and not being stopped, it
        /// calls PauseSound with false when leaving Running and with true when entering Running;
        /// other transitions do nothing.
        /// </summary>
        private void HandleFireSFXState(NORDEVEX.FSM.StateID currentStateID, NORDEVEX.FSM.StateID nextStateID)
        {
            if (isPlayingFireSFX && !isStopingFireSFX)
            {
                if (currentStateID == NORDEVEX.FSM.StateID.Running)
                {
                    _soundPlayer.PauseSound(idFireSFX, false);
                }
                else if (nextStateID == NORDEVEX.FSM.StateID.Running)
                {
                    _soundPlayer.PauseSound(idFireSFX, true);
                }
            }
        }

        /// <summary>
        /// Sets the clean mode that this class pairs with HandleOutOfRangeExplosion on the
        /// projectile system's clean-distance event.
        /// </summary>
        public override void PostProcessProjectileComponent(ref ProjectileComponent projectileCom)
        {
            projectileCom.cleanMode = ProjectileCleanMode.CallbackOverOutRange;
        }
        
        public override void PostProcessAttackComponent(ref AttackComponent attackComponent)
        {
            attackComponent.changeLogicPassthrough = true;
        }

        private void HandleOutOfRangeExplosion(ProjectileSystem.CleanDistanceEventData cleanDistanceEventData)
        {
            // The event is raised for projectiles of any weapon, so only those carrying this
            // weapon's instance ID explode here.
            if (cleanDistanceEventData.itemInstanceID == rangedWeapon.InstancedItem.InstanceID)
            {
                HandleExplosion(cleanDistanceEventData.entityPosition);
            }
        }

        /// <summary>
        /// The radius uses the item's current rarity. Explosion entity, effect and sound happen at
        /// once. The fire waits delaySpawnFire seconds in _delayActions and spawns only if Update
        /// reaches that action before Shutdown clears the list.
        /// </summary>
        private void HandleExplosion(Vector3 position)
        {
            if (debug)
            {
                Debug.Log("Staff3 has exploded", gameObject);
            }
            var statProvider = rangedWeapon.WeaponStatProvider;
            var instancedItem = rangedWeapon.InstancedItem;
            var weaponData = rangedWeapon.WeaponData;
            var aoeRadius = statProvider.GetWeaponAreaOfEffect(weaponData, instancedItem.Rarity, instancedItem);
            var rarity = instancedItem.Rarity;
            if (debug) Debug.Log($"Aoe radius: {aoeRadius} - Item rarity: {rarity}");
            SpawnExplosionEntity(position, aoeRadius);
            SpawnExplosionFX(position, aoeRadius);
            PlayExplosionSFX();
            _delayActions.Add(new DelayAction(delaySpawnFire, () =>
            {
                // A missing EffectDuration stat gives 0, so the fire expires on the first Update
                // after it spawns.
                float fireDuration = InventoryItemData.GetKeyedTieredValue(weaponData.secondaryStats, rarity, ItemStatID.EffectDuration, out float outVal) ? outVal : 0f;
                // VFX Fire
                var isSpawntFireFx = SpawnFireFX(position, aoeRadius, fireDuration, rarity);
                // Here to stack dmg
                if (isSpawntFireFx)
                {
                    // Runs only when SpawnFireFX added an entry, because SpawnFireEntity writes
                    // into the last element of fireOfStaff.
                    SpawnFireEntity(position, statProvider, weaponData, instancedItem, fireDuration, aoeRadius, rarity);
                }
            }));
        }
        
        public override void ProcOnHit(ProcPoint procPoint)
        {
            base.ProcOnHit(procPoint);
            // entityPosition selects the struck entity's position instead of the exact hit point.
            HandleExplosion(entityPosition ? procPoint.entityPosition : procPoint.position);
        }

        /// <summary>
        /// Creates the lingering fire damage entity: a keep-alive multi-hit attack with a
        /// ground-fire proc and a cylinder collider of the fire's radius. Its damage is the
        /// secondary weapon damage times scaleDamageFirePerSecond, e.g. 50 × 0.28 = 14. It lives
        /// until Update or Shutdown destroys it.
        /// </summary>
        private void SpawnFireEntity(Vector3 hitPos, IWeaponStatProvider statProvider, InventoryWeaponData weaponData, InstancedItem instancedItem, float fireDuration, float aoeRadius, ItemRarity itemRarity)
        {
            var fireEntityInstance = entityManager.Instantiate(attackEntity);
            // Pos
            hitPos.y = pinYFirePositionEntity;
            entityManager.SetComponentData(fireEntityInstance, new Translation { Value = hitPos });
            // Atk Cmp
            var dmg = _weaponStatProvider.GetWeaponSecondDamage(weaponData, itemRarity, instancedItem) * scaleDamageFirePerSecond;
            var attackComp = new AttackComponent
            {
                weapon = weaponData.ItemID,
                itemInstanceID = instancedItem.InstanceID,
                shakeType = ShakeType.Medium,
                impactType = ImpactType.None,
                alwayPassthrough = true,
                passthroughCount = 0,
                manually = true,
                damage = dmg,
                force = 0f,
                forceOrigin = hitPos.ToPinnedY(),
                critChance = 0f,
                critModifier = 0f,
                multihit = true,
                hasProc = false,
                useAtkShared = true,
                duration = multiHitAtkDuration,
            };
            ConfigGroundFireProc(ref attackComp);
            PostprocessBehaviorAttackComponent(ref attackComp);
            entityManager.SetComponentData(fireEntityInstance, attackComp);
            entityManager.SetComponentData(fireEntityInstance, new LifeTimeComponent { keepAlive = true });
            _colliderCachetor.UpdateCylinderCollider(entityManager, fireEntityInstance, aoeRadius);
            // Assign Entity
            fireOfStaff[^1].entity = fireEntityInstance;
        }

        /// <summary>
        /// Runs per instance, but the sound flags and fireCount are static, so whichever instance
        /// updates first starts or stops the shared fire sound.
        /// </summary>
        private void Update()
        {
            if (!isPlayingFireSFX && fireCount > 0)
            {
                isPlayingFireSFX = true;
                isStopingFireSFX = false;
                idFireSFX = _soundPlayer.PlayControllableSFXSound(GameSoundID.Fire, true, fadeInFireSFX, fadeOutFireSFX);
            }
            for (var i = 0; i < fireOfStaff.Count; i++)
            {
                var fire = fireOfStaff[i];
                if (!fire.triggerDelayedFireToPool)
                {
                    // Phase one burns for lifetime seconds. On expiry the particle systems stop
                    // looping so live particles fade out, and the fire stops counting toward the
                    // sound.
                    var elapsed = fire.lifetime -= Time.deltaTime;
                    if (elapsed <= 0f)
                    {
                        // Play fire off particle
                        SetLoopParticles(fire.pss, false);
                        fire.triggerDelayedFireToPool = true;
                        fireCount--;
                    }
                }
                else
                {
                    // Phase two waits timeToPool more seconds, then returns the effect to the pool
                    // and queues the entity's destruction on TaskMasterSystem, checked with Exists
                    // in case the entity is already gone.
                    var delayRemoveFireVfx = fire.timeToPool -= Time.deltaTime;
                    if (delayRemoveFireVfx <= 0f)
                    {
                        // Pool
                        PoolManager.Release(fire.fireObj);
                        taskMasterSystem.AddUpdateCallback(delegate
                        {
                            if (entityManager.Exists(fire.entity))
                            {
                                entityManager.DestroyEntity(fire.entity);
                            }
                        });
                        // Stepping i back after RemoveAt keeps the next element from being
                        // skipped; the delayed-action loop below does the same.
                        fireOfStaff.RemoveAt(i);
                        i--;
                    }
                }
            }
            // Once no fires remain the sound is stopped a single time; isStopingFireSFX blocks a
            // second StopSound here, in Shutdown and in the state handler.
            if (isPlayingFireSFX && fireCount == 0)
            {
                isPlayingFireSFX = false;
                if (!isStopingFireSFX)
                {
                    isStopingFireSFX = true;
                    _soundPlayer.StopSound(idFireSFX);
                }
            }
            for (int i = 0; i < _delayActions.Count; i++)
            {
                var delayAction = _delayActions[i];
                // Each delayed action runs once, when its remainingTime drops to zero or below,
                // and then leaves the list.
                if ((delayAction.remainingTime -= Time.deltaTime) <= 0f)
                {
                    delayAction.action?.Invoke();
                    _delayActions.RemoveAt(i);
                    i--;
                }
            }
        }

        private void SetLoopParticles(ParticleSystem[] pss, bool loop)
        {
            foreach (var ps in pss)
            {
                var main = ps.main;
                main.loop = loop;
            }
        }

        /// <summary>
        /// Fits this rarity's cached circle to the level edges and, if any part lies inside the
        /// level, gives it to every particle system's shape. Emission per system is aoeRad ×
        /// fireEmissionCurve(t) / rateOverTimeParticleFire[i] × factorMesh, where t places aoeRad
        /// in rangeAoe and factorMesh is the mesh's triangle-index count over defaultTris, capped
        /// at 1. For aoeRad 1.75 and rangeAoe (0.5, 3), t = 0.5; a mesh with 144 indices gives
        /// factorMesh 0.5.
        /// </summary>
        private bool ConfigVFXFire(ParticleSystem[] pss, float aoeRad, ItemRarity itemRarity, Vector3 hitPos)
        {
            var fireMesh = CreateMeshShapeFireParticles(cachedMeshFireVFX[instancedItemID][itemRarity], hitPos, aoeRad);
            if (fireMesh.IsWithinLevelLayout)
            {
                for (int i = 0; i < pss.Length; i++)
                {
                    var ps = pss[i];
                    var shape = ps.shape;
                    // A shape mesh from an earlier cut belongs to no cache, so it is destroyed
                    // before being replaced; cached circles are kept.
                    if (shape.mesh != null && !IsCachedMesh(shape.mesh))
                    {
                        UnityEngine.Object.Destroy(shape.mesh);
                    }
                    shape.mesh = fireMesh.Mesh;
                    if (debug) Debug.Log($"Mesh triangles count: {shape.mesh.triangles.Length}");
                    var factorMesh = Mathf.Clamp01(fireMesh.Mesh.triangles.Length * 1f / defaultTris);
                    var emission = ps.emission;
                    var t = Mathf.InverseLerp(rangeAoe.x, rangeAoe.y, aoeRad);
                    var curveFactor = fireEmissionCurve.Evaluate(t);
                    emission.rateOverTime = aoeRad * curveFactor / rateOverTimeParticleFire[i] * factorMesh;
                }
                return true;
            }
            // Returning false makes SpawnFireFX release the effect without spawning fire.
            return false;
        }

        /// <summary>
        /// Loops are switched back on because an expired fire leaves them off before it returns to
        /// the pool.
        /// </summary>
        private bool SpawnFireFX(Vector3 hitPos, float aoeRadius, float fireDuration, ItemRarity itemRarity)
        {
            // Create mesh fire
            var vfx = PoolManager.GetPool(firePrefab).RetrieveObject(hitPos, Quaternion.identity);
            var pss = vfx.GetComponentsInChildren<ParticleSystem>();
            SetLoopParticles(pss, true);
            if (!ConfigVFXFire(pss, aoeRadius, itemRarity, hitPos))
            {
                PoolManager.Release(vfx);
                return false;
            }
            hitPos.y = pinYFirePositionFX;
            vfx.transform.position = hitPos;
            if (debug) Debug.Log($"Radius fire: {aoeRadius.ToString()}");
            var fireVfxData = new FireVFXData
            {
                lifetime = fireDuration,
                fireObj = vfx,
                pss = pss,
                timeToPool = delayedFireToPool
            };
            // Add
            fireOfStaff.Add(fireVfxData);
            // Counts toward the shared fire sound until Update sees its lifetime run out.
            fireCount++;
            return true;
        }

        /// <summary>
        /// A single burst: damage is weapon damage times damageExplosionScale with the weapon's
        /// knockback and crit stats, and its LifeTimeComponent lets it expire after
        /// lifeTimeExplosion seconds. The collider radius is aoeRadius × scaleEntityExplosion, so
        /// radius 2 with scale 1 stays 2.
        /// </summary>
        private void SpawnExplosionEntity(Vector3 hitPos, float aoeRadius)
        {
            if (debug)
            {
                Debug.Log($"Enemy's hit position: {hitPos.ToString()}");
            }
            // Spawn explosion entity
            var explosionEntityInstance = entityManager.Instantiate(attackEntity);
            var statProvider = rangedWeapon.WeaponStatProvider;
            var weaponData = rangedWeapon.WeaponData;
            var instancedItem = rangedWeapon.InstancedItem;
            // Pos
            hitPos.y = pinYExplosionPositionEntity;
            entityManager.SetComponentData(explosionEntityInstance, new Translation { Value = hitPos });
            // Atk Cmp
            var attackComp = new AttackComponent
            {
                weapon = weaponData.ItemID,
                itemInstanceID = instancedItem.InstanceID,
                impactType = ImpactType.Medium,
                alwayPassthrough = true,
                passthroughCount = 0,
                manually = true,
                damage = statProvider.GetWeaponDamage(weaponData, instancedItem.Rarity, instancedItem) * damageExplosionScale,
                force = statProvider.GetWeaponKnockback(weaponData, instancedItem.Rarity),
                forceOrigin = hitPos.ToPinnedY(),
                critChance = statProvider.GetWeaponCritChance(weaponData, instancedItem.Rarity, instancedItem),
                critModifier = statProvider.GetWeaponCritModifier(weaponData, instancedItem.Rarity, instancedItem),
                multihit = true,
                hasProc = false,
            };
            PostprocessBehaviorAttackComponent(ref attackComp);
            entityManager.SetComponentData(explosionEntityInstance, attackComp);
            entityManager.SetComponentData(explosionEntityInstance, new LifeTimeComponent { lifetime = lifeTimeExplosion, totalLifetime = lifeTimeExplosion, keepAlive = false });
            aoeRadius *= scaleEntityExplosion;
            _colliderCachetor.UpdateCylinderCollider(entityManager, explosionEntityInstance, aoeRadius);
        }

        /// <summary>
        /// Scales the pooled effect by scaleFX × aoeRadius and hands it to DelayedPoolManager to
        /// return after explosionFXDuration seconds.
        /// </summary>
        private void SpawnExplosionFX(Vector3 hitPos, float aoeRadius)
        {
            var vfx = PoolManager.GetPool(explosionPrefab).RetrieveObject(hitPos, Quaternion.identity);
            hitPos.y = pinYPositionExplosionFX;
            vfx.transform.position = hitPos;
            vfx.transform.localScale = Vector3.one * scaleFX * aoeRadius;
            DelayedPoolManager.Instance.AddToPoolLater(vfx, explosionFXDuration);
        }

        private void PlayExplosionSFX()
        {
            if ((bool)explosionAudioBundle)
            {
                _soundPlayer?.PlayThrottledSFXSound(explosionAudioBundle);
            }
        }
        
        /// <summary>
        /// Linear search through every cached mesh of every instance, so meshes shared through the
        /// cache are not destroyed.
        /// </summary>
        private static bool IsCachedMesh(Mesh mesh)
        {
            foreach (var (_, dict) in cachedMeshFireVFX)
            {
                foreach (var (_, cachedMesh) in dict)
                {
                    if (mesh == cachedMesh)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Clips the fire circle to the level rectangle, whose x and y give its minimum corner and
        /// whose z and w give its size along world x and z. At most one x edge and one z edge are
        /// cut. Each plane sits at the edge's offset from spawnPos, so the mesh is treated as
        /// centred on the origin. With rect x = 0, spawnPos.x = 1 and radius 2, the plane sits at x
        /// = -1 and the positive side, inside the level, is kept.
        /// </summary>
        private FireMeshData CreateMeshShapeFireParticles(Mesh mesh, Vector3 spawnPos, float radiusFire)
        {
            var rectLevelLayout = _levelLayoutProvider.GetLevelLayoutRect();
            var planeNormal = Vector3.zero;
            Mesh newMesh = null;

            // Vertical side test.
            if (spawnPos.x - radiusFire < rectLevelLayout.x)
            {
                planeNormal.x = rectLevelLayout.x - spawnPos.x;
                var cutPlaneX = new Plane();
                cutPlaneX.SetNormalAndPosition(Vector3.right, planeNormal);
                var xCutMesh = new SliceableMesh(cutPlaneX, mesh);
                xCutMesh.ComputeNewMeshes();
                newMesh = xCutMesh.PositiveSideMesh;
            }
            else if (spawnPos.x + radiusFire > rectLevelLayout.x + rectLevelLayout.z)
            {
                planeNormal.x = rectLevelLayout.x + rectLevelLayout.z - spawnPos.x;
                var cutPlaneX = new Plane();
                cutPlaneX.SetNormalAndPosition(Vector3.right, planeNormal);
                var xCutMesh = new SliceableMesh(cutPlaneX, mesh);
                xCutMesh.ComputeNewMeshes();
                newMesh = xCutMesh.NegativeSideMesh;
            }
            // Horizontal side test.
            if (spawnPos.z - radiusFire < rectLevelLayout.y)
            {
                // The z offset goes onto the plane's y with its sign flipped, and the kept side is
                // chosen to match that flip.
                planeNormal.y = -(rectLevelLayout.y - spawnPos.z);
                var cutPlaneZ = new Plane();
                cutPlaneZ.SetNormalAndPosition(Vector3.up, planeNormal);
                var zCutMesh = new SliceableMesh(cutPlaneZ, newMesh != null ? newMesh : mesh);
                zCutMesh.ComputeNewMeshes();
                // A mesh from an earlier x cut is sliced again and then destroyed, so only the
                // final mesh survives.
                if (newMesh != null) UnityEngine.Object.Destroy(newMesh);
                newMesh = zCutMesh.NegativeSideMesh;
            }
            else if (spawnPos.z + radiusFire > rectLevelLayout.y + rectLevelLayout.w)
            {
                planeNormal.y = -(rectLevelLayout.y + rectLevelLayout.w - spawnPos.z);
                var cutPlaneZ = new Plane();
                cutPlaneZ.SetNormalAndPosition(Vector3.up, planeNormal);
                var zCutMesh = new SliceableMesh(cutPlaneZ, newMesh != null ? newMesh : mesh);
                zCutMesh.ComputeNewMeshes();
                if (newMesh != null) UnityEngine.Object.Destroy(newMesh);
                newMesh = zCutMesh.PositiveSideMesh;
            }
            var isWithinLevelLayout = FireWithinLevelLayout(spawnPos, radiusFire);
            // When no edge was crossed, the cached mesh itself is returned uncut.
            return newMesh != null ? new FireMeshData(newMesh, true, isWithinLevelLayout) : new FireMeshData(mesh, false, isWithinLevelLayout);
        }

        /// <summary>
        /// Tests the four corners of the square around the circle. The fire counts as inside if any
        /// single corner is inside, so it is rejected only when all four lie outside.
        /// </summary>
        private bool FireWithinLevelLayout(Vector3 origin, float radius)
        {
            var p0 = new Vector3(origin.x - radius, 0f, origin.z - radius);
            var p1 = new Vector3(origin.x - radius, 0f, origin.z + radius);
            var p2 = new Vector3(origin.x + radius, 0f, origin.z - radius);
            var p3 = new Vector3(origin.x + radius, 0f, origin.z + radius);
            var r0 = _levelLayoutProvider.IsWithinLevelLayout(p0) || _levelLayoutProvider.IsWithinLevelLayout(p1) || 
                _levelLayoutProvider.IsWithinLevelLayout(p2) || _levelLayoutProvider.IsWithinLevelLayout(p3);
            return r0;
        }

        /// <summary>
        /// Gives the fire entity a status-effect proc with chance 1. Duration and value come from
        /// the item's EffectDuration and GroundFireDmgPerSecond stats for its rarity. Without those
        /// stats they fall back to the first entry of fireProcConfiguration.procValues, which must
        /// then exist.
        /// </summary>
        private void ConfigGroundFireProc(ref AttackComponent attackComponent)
        {
            var stat = rangedWeapon.WeaponData;
            var fireDuration = InventoryItemData.GetKeyedTieredValue(stat.secondaryStats, rangedWeapon.InstancedItem.Rarity, ItemStatID.EffectDuration, out float outVal)
                ? outVal
                : fireProcConfiguration.procValues[0].duration;

            var procValue = InventoryItemData.GetKeyedTieredValue(stat.secondaryStats,
                rangedWeapon.InstancedItem.Rarity, ItemStatID.GroundFireDmgPerSecond, out float value)
                ? value
                : fireProcConfiguration.procValues[0].value;
            attackComponent.hasProc = true;
            attackComponent.procData = new ProcData
            {
                statusEffectID = fireProcConfiguration.statusEffectID,
                chance = 1f,
                duration = fireDuration,
                value = procValue,
            };
        }

        /// <summary>
        /// Undoes Setup: unsubscribes, releases every live fire and queues its entity's
        /// destruction, destroys and removes this instance's cached meshes, clears the static
        /// initialized flag so the next Setup subscribes again, and drops pending delayed fires.
        /// </summary>
        public override void Shutdown()
        {
            base.Shutdown();
            var projectileSystem = World.DefaultGameObjectInjectionWorld.GetExistingSystem<ProjectileSystem>();
            if (projectileSystem != null)
            {
                projectileSystem.OnCleanDistanceEvent -= HandleOutOfRangeExplosion;
            }
            // Cleanup the VFX Fire if the weapon is being destroyed, unequipped or change held
            foreach (var fos in fireOfStaff)
            {
                PoolManager.Release(fos.fireObj);
                taskMasterSystem.AddUpdateCallback(delegate
                {
                    if (entityManager.Exists(fos.entity))
                    {
                        entityManager.DestroyEntity(fos.entity);
                    }
                });
            }
            fireOfStaff.Clear();
            var cachedInstanceDict = cachedMeshFireVFX[instancedItemID];
            foreach (var (_, cachedMesh) in cachedInstanceDict)
            {
                UnityEngine.Object.Destroy(cachedMesh);
            }
            cachedInstanceDict.Clear();
            cachedMeshFireVFX.Remove(instancedItemID);
            if (initialized)
            {
                initialized = false;
            }
            // Only the instance that subscribed holds the delegate, so only that instance
            // unsubscribes.
            if (OnHandleFireSFX != null)
            {
                NORDEVEX.FSM.GameStateMachine.Instance.onStateExit -= OnHandleFireSFX;
                OnHandleFireSFX = null;
            }
            if (!isStopingFireSFX)
            {
                isStopingFireSFX = true;
                _soundPlayer.StopSound(idFireSFX);
            }
            _delayActions.Clear();
        }
    }
}
