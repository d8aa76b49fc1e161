/*
 * Runs the main-thread effects of breakable ECS props. Breaking a prop spawns its pieces entity,
 * then either starts a scale distortion or pushes the physics bodies at once, may spawn dust, and
 * arms a lifetime that later hands the prop to ClearBreakProp. Bomb methods set up a looping pulse
 * and write explosion damage into the prop's attack and into a one-shot hero damage area. Pooled
 * GameObject visuals (dust, explosion VFX, loot rays) share one list, and Update expires each one
 * by time or when the entity it follows is gone. _pieces links each broken prop to its pieces so
 * both are removed together, and HandleOnClearMap empties both collections.
 */
using System;
using System.Collections.Generic;
using NORDEVEX.Collector;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Physics;
using Unity.Transforms;
using UnityEngine;
using VContainer;

namespace NORDEVEX
{
    /// <summary>
    /// Main-thread side of the ECS breakable props. A broken prop gets its pieces (breakPropID),
    /// an optional distortion before they fly apart, dust, and a lifetime that ends in
    /// ClearBreakProp. Bombs pulse before they explode and their explosion is given its damage.
    /// Loot gets a light ray that stays until the loot is gone.
    /// </summary>
    public class BreakablePropManager : MonoBehaviour, IBreakablePropManager
    {
        /// <summary>
        /// One entry per bomb prop ID; GetBombExplosionSetting returns the first entry whose propID
        /// matches, else defaultBombExplosion. heroDamageRadius only shapes a hero area created
        /// here, not one the prop already carries.
        /// </summary>
        [Serializable]
        public struct BombExplosionSetting
        {
            public EntityPropID propID;
            public float damageToEnemy;
            public float damageToHero;
            public float heroDamageRadius;
        }

        [Serializable]
        public struct LootRaySetting
        {
            public BreakableEntityType entityType;
            public GameObject prefab;
        }

        [Header("Break")]
        [SerializeField] private float breakPropLifetime = 3f;
        [SerializeField] private float minForce = 5f;
        [SerializeField] private float upwardForce = 0.5f;
        [SerializeField] private float forceDuration = 0.1f;
        [SerializeField] private float distortionScale = 1.2f;
        [SerializeField] private float distortionDuration = 0.1f;
        [SerializeField] private GameObject dustPrefab;
        [SerializeField] private float dustLifetime = 1.5f;
        [SerializeField] private GameSoundID breakSound = GameSoundID.sfx_wood_break;

        [Header("Loot")]
        [SerializeField] private Vector2Int numberGold = new Vector2Int(3, 6);
        [SerializeField] private List<LootRaySetting> lootRays = new List<LootRaySetting>();
        [SerializeField] private float lootRayDuration = 10f;

        [Header("Bomb")]
        [SerializeField] private Vector2 bombScatterRadiusRange = new Vector2(2f, 6f);
        [SerializeField] private float pulseScale = 1.3f;
        [SerializeField] private float pulseDuration = 0.2f;
        /// <summary>
        /// Used for any bomb whose prop ID has no entry in bombExplosions.
        /// </summary>
        [SerializeField] private BombExplosionSetting defaultBombExplosion = new BombExplosionSetting { damageToEnemy = 50f, damageToHero = 10f, heroDamageRadius = 2f };
        [SerializeField] private List<BombExplosionSetting> bombExplosions = new List<BombExplosionSetting>();
        [SerializeField] private GameObject bombExplosionVFX;
        [SerializeField] private float bombExplosionVFXLifetime = 2f;

        /// <summary>
        /// A pooled instance with its end time in Time.time seconds; a non-null follow ends it
        /// early once that entity no longer exists.
        /// </summary>
        private class SpawnedVisual
        {
            public GameObject instance;
            public Entity follow;
            public float endTime;
        }

        /// <summary>
        /// Maps a broken prop to its pieces entity. An entry lives from SpawnBreakProp until
        /// ClearBreakProp or HandleOnClearMap, and a second break of the same prop overwrites the
        /// earlier link.
        /// </summary>
        private readonly Dictionary<Entity, Entity> _pieces = new Dictionary<Entity, Entity>();
        private readonly List<SpawnedVisual> _visuals = new List<SpawnedVisual>();
        private ISoundPlayer _soundPlayer;
        private IEntityPropProvider _entityPropProvider;
        private IUnlockStatusProvider _unlockStatusProvider;
        private URandom _random;

        /// <summary>
        /// Reads the default world on every access; only Update and HandleOnClearMap check for a
        /// missing world, and the other methods use this property without a check.
        /// </summary>
        private static EntityManager EntityManager => World.DefaultGameObjectInjectionWorld.EntityManager;

        /// <summary>
        /// The generator is created on the first call if Resolve has not made one yet, so gold can
        /// be rolled before any service is looked up.
        /// </summary>
        public int GetNumberGold => (_random ??= URandom.CreateSeeded()).Next(numberGold.x, numberGold.y + 1);

        public float2 BombScatterRadiusRange => bombScatterRadiusRange;

        private void Update()
        {
            // Visuals that follow an entity end with it; the others end at their time.
            var world = World.DefaultGameObjectInjectionWorld;
            // Iterates backwards so RemoveAt does not shift entries that have not been visited
            // yet.
            for (var i = _visuals.Count - 1; i >= 0; i--)
            {
                var visual = _visuals[i];
                // A missing world counts as the followed entity being gone; Entity.Null marks a
                // visual that only times out.
                var followGone = visual.follow != Entity.Null && (world == null || !world.EntityManager.Exists(visual.follow));
                // Example: dust spawned at Time.time 10 with dustLifetime 1.5 stays while the time
                // is below 11.5, and is released on the first Update at or after that.
                if (!followGone && Time.time < visual.endTime) continue;
                Release(visual);
                _visuals.RemoveAt(i);
            }
        }

        /// <summary>
        /// Services are looked up on first use: the container is built after the scene's Awakes.
        /// </summary>
        private void Resolve()
        {
            // _entityPropProvider works as the first-use flag: once it is set, the whole lookup is
            // skipped.
            if (_entityPropProvider != null) return;
            var container = CoreLifetimeScope.SharedContainer;
            _soundPlayer = container.Resolve<ISoundPlayer>();
            _entityPropProvider = container.Resolve<IEntityPropProvider>();
            _unlockStatusProvider = container.Resolve<IUnlockStatusProvider>();
            // ??= keeps a generator that GetNumberGold may already have created.
            _random ??= URandom.CreateSeeded();
        }

        #region Break

        /// <summary>
        /// The prop's pieces appear in its place and are pushed away from the hit, after a
        /// distortion when the prop has one. Its lifetime then runs and ends in ClearBreakProp.
        /// </summary>
        public void SpawnBreakProp(Entity propEntity)
        {
            var em = EntityManager;
            // Only live entities that carry BreakablePropComponent break; anything else returns
            // with no sound, force or lifetime.
            if (!em.Exists(propEntity) || !em.HasComponent<BreakablePropComponent>(propEntity)) return;
            Resolve();

            var prop = em.GetComponentData<BreakablePropComponent>(propEntity);
            // Translation is read without a check, so a breakable prop must carry one; a missing
            // Rotation falls back to identity.
            var position = em.GetComponentData<Translation>(propEntity).Value;
            var rotation = em.HasComponent<Rotation>(propEntity) ? em.GetComponentData<Rotation>(propEntity).Value : quaternion.identity;

            if (prop.breakPropID != EntityPropID.None)
            {
                var prefab = _entityPropProvider.GetConvertedEntityProp(prop.breakPropID);
                // A prop ID with no converted entity gives Entity.Null: no pieces are linked, and
                // only the prop's own bodies are pushed.
                if (prefab != Entity.Null)
                {
                    var pieces = em.Instantiate(prefab);
                    em.SetComponentData(pieces, new Translation { Value = position });
                    if (em.HasComponent<Rotation>(pieces)) em.SetComponentData(pieces, new Rotation { Value = rotation });
                    // LocalToWorld gets the same position, rotation and unit scale, so the matrix
                    // agrees with Translation and Rotation before any transform system recomputes
                    // it.
                    em.SetComponentData(pieces, new LocalToWorld { Value = float4x4.TRS(position, rotation, 1f) });
                    _pieces[propEntity] = pieces;
                }
            }

            // The pieces must be stored in _pieces before either branch, because AddForce (called
            // directly or later through the distortion) finds the pieces there.
            if (prop.canDistortion)
            {
                // ScaleByDurationSystem calls AddForce when the distortion has grown.
                SetPropDistortion(propEntity);
            }
            else
            {
                AddForce(propEntity);
            }

            if (prop.canSpawnDust)
            {
                SpawnDust(propEntity);
            }

            // The countdown starts now; useDifferentClean hands the prop back to ClearBreakProp.
            var lifetime = em.HasComponent<LifeTimeComponent>(propEntity)
                ? em.GetComponentData<LifeTimeComponent>(propEntity)
                : new LifeTimeComponent { totalLifetime = breakPropLifetime };
            // A zero or negative stored lifetime falls back to breakPropLifetime; for example, 0
            // becomes 3 seconds with the default setting.
            if (lifetime.totalLifetime <= 0f) lifetime.totalLifetime = breakPropLifetime;
            // The remaining time is reset to the full total, so a prop that breaks again restarts
            // its countdown.
            lifetime.lifetime = lifetime.totalLifetime;
            lifetime.keepAlive = false;
            lifetime.useDifferentClean = true;
            // This set-or-add pattern recurs throughout the class: SetComponentData needs the
            // component to be present, so AddComponentData is used when it is absent.
            if (em.HasComponent<LifeTimeComponent>(propEntity)) em.SetComponentData(propEntity, lifetime);
            else em.AddComponentData(propEntity, lifetime);

            _soundPlayer.PlayThrottledSFXSound(breakSound);
        }

        /// <summary>
        /// Removes a broken prop whose lifetime ended, with its pieces.
        /// </summary>
        public void ClearBreakProp(Entity propEntity)
        {
            var em = EntityManager;
            // The pieces are removed first and on their own, so they are destroyed even when the
            // prop entity no longer exists.
            if (_pieces.TryGetValue(propEntity, out var pieces))
            {
                if (em.Exists(pieces)) em.DestroyEntity(pieces);
                _pieces.Remove(propEntity);
            }

            if (!em.Exists(propEntity)) return;
            if (em.HasComponent<BreakablePropComponent>(propEntity))
            {
                var prop = em.GetComponentData<BreakablePropComponent>(propEntity);
                prop.isCleared = true;
                em.SetComponentData(propEntity, prop);
            }
            em.DestroyEntity(propEntity);
        }

        /// <summary>
        /// The prop swells once and settles back (ScaleUp pattern); at the top of the swell it
        /// breaks apart.
        /// </summary>
        public void SetPropDistortion(Entity propEntity)
        {
            var em = EntityManager;
            if (!em.Exists(propEntity)) return;
            // GetScale falls back to 1 on every axis, and SetScaleUpDown then adds a
            // NonUniformScale with that start value.
            var scale = GetScale(em, propEntity);
            // Example: with scale (1,1,1) and distortionScale 1.2, the target is (1.2,1.2,1.2),
            // reached over distortionDuration (0.1 s by default).
            SetScaleUpDown(em, propEntity, new ScaleUpDownComponent
            {
                canScale = true,
                scalePattern = ScalePattern.ScaleUp,
                loop = false,
                duration = distortionDuration,
                scaleUp = true,
                startScaleValue = scale,
                targetScaleValue = scale * distortionScale,
                additionParameter = scale,
                scaleValueTemp = scale
            });
        }

        public void SpawnDust(Entity propEntity)
        {
            var em = EntityManager;
            // Needs a dust prefab and a live entity with a Translation. The dust follows
            // Entity.Null and only times out, so it can outlive the prop.
            if (dustPrefab == null || !em.Exists(propEntity) || !em.HasComponent<Translation>(propEntity)) return;
            var position = em.GetComponentData<Translation>(propEntity).Value;
            SpawnVisual(dustPrefab, position, Entity.Null, dustLifetime);
        }

        /// <summary>
        /// Pushes the prop's pieces (and its own physics children) away from the hit origin, a
        /// little upward, with the hit's force (at least minForce).
        /// </summary>
        public void AddForce(Entity propEntity)
        {
            var em = EntityManager;
            if (!em.Exists(propEntity)) return;
            var origin = em.HasComponent<Translation>(propEntity) ? em.GetComponentData<Translation>(propEntity).Value : float3.zero;
            // The force is max(hit force, minForce): a hit of 2 with minForce 5 pushes at 5, and a
            // hit of 12 pushes at 12.
            var force = minForce;
            if (em.HasComponent<BreakablePropComponent>(propEntity))
            {
                var prop = em.GetComponentData<BreakablePropComponent>(propEntity);
                force = math.max(prop.force, minForce);
                // A prop never hit has no origin: it bursts from below its centre.
                origin = prop.force > 0f ? prop.forceOrigin : origin - new float3(0f, 1f, 0f);
            }

            // Bodies come from the prop's own hierarchy and from its linked pieces, so a prop
            // without pieces can still scatter its physics children.
            var bodies = new List<Entity>();
            CollectBodies(em, propEntity, bodies);
            if (_pieces.TryGetValue(propEntity, out var pieces) && em.Exists(pieces)) CollectBodies(em, pieces, bodies);

            foreach (var body in bodies)
            {
                var bodyPosition = em.GetComponentData<Translation>(body).Value;
                // The direction is horizontal only; a body straight above or below the origin gets
                // +z instead of a zero vector. Example: a body at (3,0,4) from origin (0,0,0)
                // gives (0.6,0,0.8), and with upwardForce 0.5 the result is normalize(0.6,0.5,0.8)
                // ≈ (0.54,0.45,0.72).
                var direction = math.normalizesafe(new float3(bodyPosition.x - origin.x, 0f, bodyPosition.z - origin.z), new float3(0f, 0f, 1f));
                var addForce = new AddForceComponent
                {
                    force = force,
                    forceVector = math.normalizesafe(direction + new float3(0f, upwardForce, 0f)),
                    duration = forceDuration
                };
                // An existing AddForceComponent has its values replaced by this push.
                if (em.HasComponent<AddForceComponent>(body)) em.SetComponentData(body, addForce);
                else em.AddComponentData(body, addForce);
            }
        }

        /// <summary>
        /// The entity and its children that carry a physics body.
        /// </summary>
        private static void CollectBodies(EntityManager em, Entity entity, List<Entity> bodies)
        {
            // An entity counts as a body only with velocity, mass and Translation, since AddForce
            // reads its Translation without a check.
            if (em.HasComponent<PhysicsVelocity>(entity) && em.HasComponent<PhysicsMass>(entity) && em.HasComponent<Translation>(entity))
            {
                bodies.Add(entity);
            }
            if (!em.HasComponent<Child>(entity)) return;
            var children = em.GetBuffer<Child>(entity);
            // The child entities are copied into a list before the depth-first recursion; children
            // that no longer exist are skipped.
            var childEntities = new List<Entity>();
            for (var i = 0; i < children.Length; i++) childEntities.Add(children[i].Value);
            foreach (var child in childEntities)
            {
                if (em.Exists(child)) CollectBodies(em, child, bodies);
            }
        }

        #endregion

        #region Bomb

        /// <summary>
        /// A bomb about to explode pulses between its scale and pulseScale times it.
        /// </summary>
        public void SetupItemBombPulsating(Entity bombEntity)
        {
            var em = EntityManager;
            if (!em.Exists(bombEntity)) return;
            var scale = GetScale(em, bombEntity);
            // Same setup as the distortion, but a looping Pulse: with scale 1 and pulseScale 1.3,
            // the target scale is 1.3.
            SetScaleUpDown(em, bombEntity, new ScaleUpDownComponent
            {
                canScale = true,
                scalePattern = ScalePattern.Pulse,
                loop = true,
                duration = pulseDuration,
                scaleUp = true,
                startScaleValue = scale,
                targetScaleValue = scale * pulseScale,
                additionParameter = scale
            });
        }

        /// <summary>
        /// The explosion's attack hurts enemies from its centre; its hero damage becomes a one-shot
        /// hero damage area. Damages not given come from the setting of piecesId.
        /// </summary>
        public void SetupItemBombExplosion(Entity propEntity, EntityPropID piecesId, float? customEnemyDamage = null, float? customHeroDamage = null)
        {
            var em = EntityManager;
            if (!em.Exists(propEntity)) return;
            var setting = GetBombExplosionSetting(piecesId);
            // Explicit damages win over the setting even when they are 0; a customHeroDamage of 0
            // skips the hero area entirely.
            var enemyDamage = customEnemyDamage ?? setting.damageToEnemy;
            var heroDamage = customHeroDamage ?? setting.damageToHero;
            // Translation is read without a check; this position becomes the attack's forceOrigin.
            var position = em.GetComponentData<Translation>(propEntity).Value;

            // Without an AttackComponent, this call gives enemies no damage, and only the hero
            // area may still be set up.
            if (em.HasComponent<AttackComponent>(propEntity))
            {
                var attack = em.GetComponentData<AttackComponent>(propEntity);
                attack.damage = enemyDamage;
                attack.forceOrigin = position;
                em.SetComponentData(propEntity, attack);
            }

            if (heroDamage <= 0f) return;
            // An existing EnemyProjectileComponent keeps its own radius, shape and oneShot, and
            // only its damage is replaced; a new one takes heroDamageRadius from the setting.
            var heroArea = em.HasComponent<EnemyProjectileComponent>(propEntity)
                ? em.GetComponentData<EnemyProjectileComponent>(propEntity)
                : new EnemyProjectileComponent { oneShot = true, radius = setting.heroDamageRadius, damageShape = DamageShape.SPHERE };
            heroArea.damage = heroDamage;
            if (em.HasComponent<EnemyProjectileComponent>(propEntity)) em.SetComponentData(propEntity, heroArea);
            else em.AddComponentData(propEntity, heroArea);
        }

        public void SpawnBombExplosionVFX(float3 position)
        {
            // Resolve runs here because this may be the first call that needs the sound player.
            Resolve();
            if (bombExplosionVFX != null)
            {
                SpawnVisual(bombExplosionVFX, position, Entity.Null, bombExplosionVFXLifetime);
            }
            _soundPlayer.PlayThrottledSFXSound(GameSoundID.sfx_bomb_explode);
        }

        private BombExplosionSetting GetBombExplosionSetting(EntityPropID propID)
        {
            foreach (var setting in bombExplosions)
            {
                if (setting.propID == propID) return setting;
            }
            return defaultBombExplosion;
        }

        #endregion

        #region Loot

        /// <summary>
        /// A light ray of the loot's type stands at spawnPosition until the loot entity is gone, or
        /// for the loot's remaining lifetime when it has one.
        /// </summary>
        public void SpawnLootRay(Entity propEntity, float3 spawnPosition, BreakableEntityType pickUpType)
        {
            GameObject prefab = null;
            // Scans every entry, so the last entry matching pickUpType wins; no match means no
            // ray.
            foreach (var ray in lootRays)
            {
                if (ray.entityType == pickUpType) prefab = ray.prefab;
            }
            if (prefab == null) return;

            var em = EntityManager;
            // Example: loot with 4 s left and keepAlive false gets a 4 s ray; keepAlive, or no
            // lifetime, gives lootRayDuration (10 s). Either way the ray follows propEntity and
            // ends early once that entity is destroyed.
            var duration = lootRayDuration;
            if (em.Exists(propEntity) && em.HasComponent<LifeTimeComponent>(propEntity))
            {
                var lifetime = em.GetComponentData<LifeTimeComponent>(propEntity);
                if (!lifetime.keepAlive && lifetime.lifetime > 0f) duration = lifetime.lifetime;
            }
            SpawnVisual(prefab, spawnPosition, propEntity, duration);
        }

        /// <summary>
        /// A broken barrel counts for the achievements.
        /// </summary>
        public void HandleBarrelBroken(float3 position)
        {
            Resolve();
            // Each broken barrel adds 1 to the BreakBarrel count; the position argument is not
            // used.
            _unlockStatusProvider.ProcessEvent(new CollectorEvent
            {
                eventType = CollectorEventType.BreakBarrel,
                value = 1
            });
        }

        #endregion

        public void HandleOnClearMap()
        {
            // Every visual goes back to the pool at once, whatever its end time or followed
            // entity.
            foreach (var visual in _visuals)
            {
                Release(visual);
            }
            _visuals.Clear();

            var world = World.DefaultGameObjectInjectionWorld;
            // Pieces are destroyed only while the world exists and is created, but _pieces is
            // cleared either way, so no link survives a map clear; the prop entities themselves
            // are not touched.
            if (world != null && world.IsCreated)
            {
                foreach (var pieces in _pieces.Values)
                {
                    if (world.EntityManager.Exists(pieces)) world.EntityManager.DestroyEntity(pieces);
                }
            }
            _pieces.Clear();
        }

        private void SpawnVisual(GameObject prefab, float3 position, Entity follow, float duration)
        {
            // Instances come from the prefab's pool at the prefab's own rotation and are returned
            // through Release rather than destroyed.
            var instance = PoolManager.GetPool(prefab).RetrieveObject(position, prefab.transform.rotation);
            _visuals.Add(new SpawnedVisual { instance = instance, follow = follow, endTime = Time.time + duration });
        }

        private static void Release(SpawnedVisual visual)
        {
            // A null instance, including a Unity object destroyed elsewhere, is skipped rather
            // than released.
            if (visual.instance != null) PoolManager.Release(visual.instance);
        }

        private static float3 GetScale(EntityManager em, Entity entity)
        {
            return em.HasComponent<NonUniformScale>(entity) ? em.GetComponentData<NonUniformScale>(entity).Value : new float3(1f);
        }

        /// <summary>
        /// ScaleByDurationSystem only moves entities that have a NonUniformScale.
        /// </summary>
        private static void SetScaleUpDown(EntityManager em, Entity entity, ScaleUpDownComponent scaleUpDown)
        {
            // The added scale starts at startScaleValue, so the entity begins exactly at the
            // animation's start.
            if (!em.HasComponent<NonUniformScale>(entity)) em.AddComponentData(entity, new NonUniformScale { Value = scaleUpDown.startScaleValue });
            if (em.HasComponent<ScaleUpDownComponent>(entity)) em.SetComponentData(entity, scaleUpDown);
            else em.AddComponentData(entity, scaleUpDown);
        }
    }
}
