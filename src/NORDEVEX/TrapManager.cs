/*
 * Spawns and configures trap hitbox entities in the default ECS world, and tracks looping trap
 * sounds. Each trap spawn instantiates a pair of casting entities from prefabs converted once in
 * Awake. One carries an AttackComponent that hurts enemies and the other an
 * EnemyProjectileComponent that hurts the hero, and both expire through LifeTimeComponent. Falling
 * and poison traps defer work through DOTween timers that are registered with the tween cleaner,
 * and the poison callbacks queue their entity edits onto TaskMasterSystem's update. Map generator
 * events feed newly placed trap entities into a set-up step that randomizes start timers and
 * speeds, while pause and state events pause, resume or stop the reference-counted sounds in
 * soundDict.
 */
using NORDEVEX.DungeonGenerator;
using NORDEVEX.FSM;
using DG.Tweening;
using System;
using System.Collections.Generic;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using UnityEngine;
using VContainer;
using Random = UnityEngine.Random;

namespace NORDEVEX
{
    /// <summary>
    /// Resolves its services from the shared container in Awake, and Start then builds the collider
    /// helper and subscribes to map generation events. Spawn methods index the casting maps by
    /// (int)TrapID, so a trap whose manifest entry lacks the matching prefab throws
    /// KeyNotFoundException when spawned.
    /// </summary>
    public class TrapManager : MonoBehaviour, ITrapManager
    {
#pragma warning disable 0649
        /// <summary>
        /// Source of every per-trap setting read here: casting prefabs, damage curves, timings,
        /// indicator, muzzle and block prefabs, and difficulty bonuses.
        /// </summary>
        [SerializeField] private TrapDataManifest trapManifest;

#pragma warning restore 0649
        private EntityManager _entityManager;

        private ISoundPlayer _soundPlayer;

        private ILevelSpawner _levelSpawner;

        private IMapGenerator _mapGenerator;

        private IMapGeneratorV2 _mapGeneratorV2;

        private IDOTweenECSCleaner _doTweenEcsCleaner;

        private IEntityPropProvider _entityPropProvider;

        private IPauseGame _iPauseGame;

        private IGameStateProvider _gameStateProvider;

        private VectorFieldSystem _vectorFieldSystem;

        private TaskMasterSystem _taskMasterSystem;

        private MasterGameStateMachine _masterStateMachine;

        /// <summary>
        /// For each trap type, holds the id of the one controllable sound playing for it and how
        /// many callers currently hold it; ControllableSound increments the count and StopSound
        /// decrements it.
        /// </summary>
        private Dictionary<TrapID, TrapSound> soundDict = new Dictionary<TrapID, TrapSound>();
        
        /// <summary>
        /// Enemy-damaging casting entity prefabs keyed by (int)TrapID, filled in Initialize only
        /// for traps whose manifest entry has an enemy casting prefab.
        /// </summary>
        private Dictionary<int, Entity> enemyCastingEntityMaps;

        /// <summary>
        /// Hero-damaging casting entity prefabs keyed by (int)TrapID, filled only for traps that
        /// have a player casting prefab.
        /// </summary>
        private Dictionary<int, Entity> playerCastingEntityMaps;

        /// <summary>
        /// Block GameObjects created by AddVectorBlock, keyed by the caller's entityInQueryIndex,
        /// so later add and remove calls toggle the same object instead of creating another.
        /// </summary>
        private Dictionary<int, GameObject> trapBlockEntityMaps;

        /// <summary>
        /// Built in Start from the box geometry of the enemy casting entity stored under key 0, and
        /// used only to resize the spikes hitbox collider.
        /// </summary>
        private BoxColliderDynamic boxColliderDynamic;
   
        /// <summary>
        /// Initialize runs here, before this component's Start reads the maps it fills and
        /// subscribes to map events.
        /// </summary>
        private void Awake()
        {
            Initialize();
        }

        /// <summary>
        /// Clears the maps and removes every handler that Initialize and Start added, so the
        /// services stop calling into this destroyed component.
        /// </summary>
        private void OnDestroy()
        {
            enemyCastingEntityMaps.Clear();
            enemyCastingEntityMaps = null;
            playerCastingEntityMaps.Clear();
            playerCastingEntityMaps = null;
            trapBlockEntityMaps.Clear();

            _mapGenerator.OnEntityInitiated -= SetupTrapComponent;
            _mapGeneratorV2.OnEntityInitiated -= SetUpTrapComponentV2;
            _iPauseGame.OnPauseGame -= PauseGameHandle;
            _iPauseGame.OnUnpauseGame -= UnPauseGameHandle;
            _masterStateMachine.OnStateChange -= HandleChangeState;
            GameStateMachine.Instance.onStateEnter -= HandleStateEnter;
        }

        /// <summary>
        /// Services come from CoreLifetimeScope's shared container and systems from the default
        /// injection world. Each manifest entry contributes up to two converted entities, one per
        /// casting map, so a trap may have an enemy side, a hero side, both or neither.
        /// </summary>
        private void Initialize()
        {
            // infra
            _levelSpawner = CoreLifetimeScope.SharedContainer.Resolve<ILevelSpawner>();
            _mapGenerator = CoreLifetimeScope.SharedContainer.Resolve<IMapGenerator>();
            _mapGeneratorV2 = CoreLifetimeScope.SharedContainer.Resolve<IMapGeneratorV2>();
            _doTweenEcsCleaner = CoreLifetimeScope.SharedContainer.Resolve<IDOTweenECSCleaner>();
            _entityPropProvider = CoreLifetimeScope.SharedContainer.Resolve<IEntityPropProvider>();

            _soundPlayer = CoreLifetimeScope.SharedContainer.Resolve<ISoundPlayer>();
            _iPauseGame = CoreLifetimeScope.SharedContainer.Resolve<IPauseGame>();
            _gameStateProvider = CoreLifetimeScope.SharedContainer.Resolve<IGameStateProvider>();

            _entityManager = World.DefaultGameObjectInjectionWorld.EntityManager;
            _taskMasterSystem = World.DefaultGameObjectInjectionWorld.GetExistingSystem<TaskMasterSystem>();

            enemyCastingEntityMaps = new Dictionary<int, Entity>();
            playerCastingEntityMaps = new Dictionary<int, Entity>();
            trapBlockEntityMaps = new Dictionary<int, GameObject>();

            foreach (var data in trapManifest.trapList)
            {
                var castingAttackEnemyPrefab = data.castingAttackEnemyPrefab;
                // A later manifest entry with the same trapID overwrites the earlier entry's
                // entity in either map.
                if (castingAttackEnemyPrefab != null)
                {
                    enemyCastingEntityMaps[(int)data.trapID] = _entityPropProvider.ConvertEntity(castingAttackEnemyPrefab);
                }

                var castingAttackPlayerPrefab = data.castingAttackPlayerPrefab;
                if (castingAttackPlayerPrefab != null)
                {
                    playerCastingEntityMaps[(int)data.trapID] = _entityPropProvider.ConvertEntity(castingAttackPlayerPrefab);
                }
            }

            // The vector field system is created if the world lacks it, whereas TaskMasterSystem
            // above is only looked up.
            _vectorFieldSystem = World.DefaultGameObjectInjectionWorld.GetOrCreateSystem<VectorFieldSystem>();            

            _iPauseGame.OnPauseGame += PauseGameHandle;
            _iPauseGame.OnUnpauseGame += UnPauseGameHandle;
            // GameStateMachine is reached through its static instance, not through the container.
            GameStateMachine.Instance.onStateEnter += HandleStateEnter;

            _masterStateMachine = CoreLifetimeScope.SharedContainer.Resolve<MasterGameStateMachine>();
            _masterStateMachine.OnStateChange += HandleChangeState;
        }

        private void Start()
        {
            boxColliderDynamic = new BoxColliderDynamic();
            boxColliderDynamic.GetDefaultBoxGeometry(_entityManager, enemyCastingEntityMaps[0], 1f);
            // Map event handlers are attached only here, after Initialize has resolved the
            // services and filled the maps that they read.
            _mapGenerator.OnEntityInitiated += SetupTrapComponent;
            _mapGeneratorV2.OnEntityInitiated += SetUpTrapComponentV2;
        }

        /// <summary>
        /// Only SpikesA spawns anything, and every other ID returns at once. Both entities live 0.5
        /// seconds at the same position and rotation. The enemy hitbox gets level-scaled damage and
        /// a collider resized to areaOfEnemyDamage, and the hero hitbox gets a cube shape with
        /// radiusOfHeroDamage.
        /// </summary>
        public void SpawnSpikesCasting(TrapID trapID, float3 position, quaternion rot)
        {
            if (trapID != TrapID.SpikesA)
            {
                return;
            }

            var trapData = trapManifest.GetData(trapID);
            var enemyCastingEntityMap = enemyCastingEntityMaps[(int)trapID];

            //-----Attack enemy entity
            var spawnedEntity = _entityManager.Instantiate(enemyCastingEntityMap);
            // LifeTimeComponent is not the only thing written: Translation, Rotation and
            // LocalToWorld are all set, so the new entity already sits at its spot before the
            // transform systems next rebuild LocalToWorld.
            _entityManager.SetComponentData(spawnedEntity, new Translation { Value = position });
            _entityManager.SetComponentData(spawnedEntity, new Rotation { Value = rot });
            _entityManager.SetComponentData(spawnedEntity, new LocalToWorld { Value = new float4x4(rot, position) });
            
            var attackComponent = _entityManager.GetComponentData<AttackComponent>(spawnedEntity);
            attackComponent.damage = GetTrapEnemyDamage(trapData);
            attackComponent.forceOrigin = _entityManager.GetComponentData<Translation>(spawnedEntity).Value.toPinnedY();
            attackComponent.alwayPassthrough = true;
            _entityManager.SetComponentData(spawnedEntity, attackComponent);

            _entityManager.SetComponentData(spawnedEntity,
                new LifeTimeComponent
                {
                    lifetime = 0.5f,
                    totalLifetime = 0.5f,
                    keepAlive = false
                });
            
            // Depends on Start having run, since boxColliderDynamic is created there.
            boxColliderDynamic.UpdateColliderEntity(_entityManager, spawnedEntity, trapData.areaOfEnemyDamage);
            //----------
            
            //-----Hero
            var playerCastingEntityMap = playerCastingEntityMaps[(int)trapID];

            var heroSpawnedEntity = _entityManager.Instantiate(playerCastingEntityMap);

            _entityManager.SetComponentData(heroSpawnedEntity, new Translation { Value = position });
            _entityManager.SetComponentData(heroSpawnedEntity, new Rotation { Value = rot });
            _entityManager.SetComponentData(heroSpawnedEntity, new LocalToWorld { Value = new float4x4(rot, position) });

            // The hero-side hitbox reuses EnemyProjectileComponent; only its shape, damage and
            // radius are changed from the prefab's values.
            var projectileComponent = _entityManager.GetComponentData<EnemyProjectileComponent>(heroSpawnedEntity);
            projectileComponent.damageShape = DamageShape.Cube;
            projectileComponent.damage = GetDamageHero(trapData);
            projectileComponent.radius = trapData.radiusOfHeroDamage;

            _entityManager.SetComponentData(heroSpawnedEntity, projectileComponent);

            _entityManager.SetComponentData(heroSpawnedEntity, new LifeTimeComponent
            {
                lifetime = 0.5f,
                totalLifetime = 0.5f,
                keepAlive = false
            });
        }

        public TrapData GetTrapData(TrapID trapID)
        {
            return trapManifest.GetData(trapID);
        }

        /// <summary>
        /// Enemy damage grows linearly with level as (CurrentLevel + 1) * x + y, then is multiplied
        /// by the manifest's bonus for the current difficulty. With level 2, damageToEnemy (5, 3)
        /// and a bonus of 1.5, this gives (3 * 5 + 3) * 1.5 = 27. Null data yields 1 with no bonus
        /// applied.
        /// </summary>
        public float GetTrapEnemyDamage(TrapData data)
        {
            if (data == null)
                return 1;

            var dmgRes = ((_levelSpawner.CurrentLevel + 1) * data.damageToEnemy.x + data.damageToEnemy.y);
            var bonus = trapManifest.GetDamageBonusByDifficulty(data, _gameStateProvider.CurrentDifficultyModifier.difficultyID);

            return dmgRes * bonus;
        }

        /// <summary>
        /// Uses the same linear curve as enemy damage, on damageToHero and without any difficulty
        /// bonus; level 0 with (4, 2) gives 1 * 4 + 2 = 6. Null data yields 1.
        /// </summary>
        public float GetDamageHero(TrapData data)
        {
            if (data == null)
                return 1;

            return (_levelSpawner.CurrentLevel + 1) * data.damageToHero.x + data.damageToHero.y;
        }

        public int GetTrapCount(int level)
        {
            return trapManifest.GetTrapCount(level);
        }

        /// <summary>
        /// Spawns an enemy and a hero hitbox that both live for duration seconds and spin with
        /// identical SpinningComponent settings, so the two sweeps stay aligned. Both face
        /// direction, using world up as the up axis.
        /// </summary>
        public void SpawnFireTrap(TrapID id, float3 position, float3 direction, float duration, float rotationSpeed, float angle)
        {
            var data = trapManifest.GetData(id);
            var y0Pos = position;
            y0Pos.y = 0;

            //-----Attack enemy entity
            var enemyCastingEntity = enemyCastingEntityMaps[(int)id];
            var enemySpawnedEntity = _entityManager.Instantiate(enemyCastingEntity);
            
            quaternion rotation = quaternion.LookRotation(direction, math.up());

            _entityManager.SetComponentData(enemySpawnedEntity, new Translation { Value = position });
            _entityManager.SetComponentData(enemySpawnedEntity, new Rotation { Value = rotation});
            _entityManager.SetComponentData(enemySpawnedEntity, new LocalToWorld { Value = new float4x4(rotation, position) });
            var attackComponent = _entityManager.GetComponentData<AttackComponent>(enemySpawnedEntity);
            attackComponent.damage = GetTrapEnemyDamage(data);
            attackComponent.forceOrigin = _entityManager.GetComponentData<Translation>(enemySpawnedEntity).Value.toPinnedY();
            attackComponent.alwayPassthrough = true;
            _entityManager.SetComponentData(enemySpawnedEntity, attackComponent);

            _entityManager.SetComponentData(enemySpawnedEntity,
                new LifeTimeComponent
                {
                    lifetime = duration,
                    totalLifetime = duration,
                    keepAlive = false
                });

            var spinningComp = _entityManager.GetComponentData<SpinningComponent>(enemySpawnedEntity);
            spinningComp.speed = rotationSpeed;
            spinningComp.duration = duration;
            spinningComp.startRots = rotation;
            // The timer starts at the full duration, matching the lifetime set above.
            spinningComp.timer = duration;
            spinningComp.easingType = data.easingType;
            // The angle's sign follows the spin direction. With angle 45 or -45, rotationSpeed -2
            // yields -45 and rotationSpeed 3 yields 45; a rotationSpeed of 0 counts as negative.
            spinningComp.angle = rotationSpeed > 0 ? math.abs(angle) : -math.abs(angle);
            _entityManager.SetComponentData(enemySpawnedEntity, spinningComp);
            //----------

            //-----Hero
            var heroCastingEntity = playerCastingEntityMaps[(int)id];

            var heroSpawnedEntity = _entityManager.Instantiate(heroCastingEntity);

            _entityManager.SetComponentData(heroSpawnedEntity, new Translation { Value = position });
            _entityManager.SetComponentData(heroSpawnedEntity, new Rotation { Value = rotation });
            _entityManager.SetComponentData(heroSpawnedEntity, new LocalToWorld { Value = new float4x4(rotation, position) });
            // Unlike the spikes, this hero side keeps the prefab's damageShape and records its
            // startPosition.
            var projectileComponent = _entityManager.GetComponentData<EnemyProjectileComponent>(heroSpawnedEntity);
            projectileComponent.damage = GetDamageHero(data);
            projectileComponent.radius = data.radiusOfHeroDamage;
            projectileComponent.startPosition = position;
            _entityManager.SetComponentData(heroSpawnedEntity, projectileComponent);
            _entityManager.SetComponentData(heroSpawnedEntity, new LifeTimeComponent
            {
                lifetime = duration,
                totalLifetime = duration,
                keepAlive = false
            });

            // Spun with the same speed, angle, start rotation, timer and easing as the enemy side.
            var backwardTurningComp = _entityManager.GetComponentData<SpinningComponent>(heroSpawnedEntity);
            backwardTurningComp.speed = rotationSpeed;
            backwardTurningComp.duration = duration;
            backwardTurningComp.timer = duration;
            backwardTurningComp.startRots = rotation;
            backwardTurningComp.angle = rotationSpeed > 0 ? math.abs(angle) : -math.abs(angle);
            backwardTurningComp.easingType = data.easingType;
            _entityManager.SetComponentData(heroSpawnedEntity, backwardTurningComp);
            //----------
        }

        /// <summary>
        /// Shows a ground indicator immediately and, after data.targetDuration seconds, drops the
        /// falling hitboxes at the same spot. The indicator prefab is converted on every call
        /// rather than cached in the maps.
        /// </summary>
        public void SpawnFallingTrap(TrapID trapID, float3 position)
        {
            var data = trapManifest.GetData(trapID);
            var indicatorPrefab = data.indicatorPrefab;

            var enemyIndicatorEntity = _entityPropProvider.ConvertEntity(indicatorPrefab);

            float3 spawnPos = position;

            SpawnIndicator(enemyIndicatorEntity, spawnPos, data);

            // A tween from 1 to 0 with an empty setter serves only as a timer. Auto-kill is turned
            // off so the tween survives its completion, and it is then registered with the ECS
            // tween cleaner.
            var targetTweenTimerTemp = DOTween.To(() => 1, t => { }, 0, data.targetDuration).SetAutoKill(false);
            targetTweenTimerTemp.OnComplete(() =>
            {
                // The lambda captures spawnPos and data, so the drop happens where the indicator
                // was shown.
                SpawnCastingFallingTrapEntity(trapID, spawnPos, data);
            });
            _doTweenEcsCleaner.AddHandleCleanTween(targetTweenTimerTemp);
        }

        /// <summary>
        /// Scale is indicatorRange / indicatorDefaultScale, applied to all three axes; a range of 3
        /// with a default of 1.5 gives 2. A default of 0 falls back to 1 instead of dividing by
        /// zero. Changing spawnPos.y affects only this method's copy of the struct, not the
        /// caller's.
        /// </summary>
        private void SpawnIndicator(Entity indicatorEntity, float3 spawnPos, TrapData data)
        {
            var scale = data.indicatorDefaultScale != 0 ? data.indicatorRange / data.indicatorDefaultScale : 1;
            var spawnedIndicatorEntity = _entityManager.Instantiate(indicatorEntity);
            spawnPos.y = data.indicatorHeightConfig;

            _entityManager.SetComponentData(spawnedIndicatorEntity, new Translation
            {
                Value = spawnPos
            });

            _entityManager.SetComponentData(spawnedIndicatorEntity, new NonUniformScale
            {
                Value = scale
            });

            _entityManager.SetComponentData(spawnedIndicatorEntity, new LocalToWorld
            {
                Value = new float4x4(UnityEngine.Quaternion.identity, spawnPos),
            });

            // Tracking is off, so the indicator stays at the given point; targetTrackDuration
            // equals the delay SpawnFallingTrap waits before the drop.
            _entityManager.SetComponentData(spawnedIndicatorEntity, new AttackIndicatorComponent() //enemyAttack
            {
                useTrackingEntity = false,
                trackingEntity = Entity.Null,
                fadeInDuration = data.fadeInDuration,
                fadeOutDuration = data.fadeOutDuration,
                useTargetFrame = false,
                targetTrackDuration = data.targetDuration,
                radius = data.indicatorRadius
            });
        }

        /// <summary>
        /// Spawns the falling hero hitbox at data.height above the target, places an enemy hitbox
        /// areaOfEnemyDamage higher that follows it, then spawns a falling visual object. With
        /// height 10, area 1 and speed 5, the enemy lifetime is 11 / 5 + 0.1 = 2.3 seconds and the
        /// hero lifetime is 10 / 5 + 0.1 = 2.1 seconds.
        /// </summary>
        private void SpawnCastingFallingTrapEntity(TrapID trapID, float3 position, TrapData data)
        {
            var castingEntity = enemyCastingEntityMaps[(int)trapID];
            var spawnPos = position;
            // Only y is replaced while x and z stay at the target, so the drop is straight down.
            spawnPos.y = data.height;
            
            //-----Attack enemy entity
            var areaOfDamagePos = spawnPos;
            areaOfDamagePos.y += data.areaOfEnemyDamage;

            var spawnedEntity = _entityManager.Instantiate(castingEntity);
            var rotation = quaternion.identity;

            _entityManager.SetComponentData(spawnedEntity, new Translation { Value = areaOfDamagePos });
            _entityManager.SetComponentData(spawnedEntity, new Rotation { Value = rotation });
            _entityManager.SetComponentData(spawnedEntity, new LocalToWorld { Value = new float4x4(rotation, areaOfDamagePos) });

            var attackComponent = _entityManager.GetComponentData<AttackComponent>(spawnedEntity);
            attackComponent.damage = GetTrapEnemyDamage(data);
            attackComponent.forceOrigin = _entityManager.GetComponentData<Translation>(spawnedEntity).Value.toPinnedY();
            attackComponent.alwayPassthrough = true;
            _entityManager.SetComponentData(spawnedEntity, attackComponent);

            _entityManager.SetComponentData(spawnedEntity,
                new LifeTimeComponent
                {
                    lifetime = (data.height + data.areaOfEnemyDamage) / data.speed + 0.1f,
                    totalLifetime = (data.height + data.areaOfEnemyDamage) / data.speed + 0.1f,
                    keepAlive = false
                });
            //----------



            //-----Hero
            var heroCastingEntity = playerCastingEntityMaps[(int)trapID];

            var heroSpawnedEntity = _entityManager.Instantiate(heroCastingEntity);

            _entityManager.SetComponentData(heroSpawnedEntity, new Translation { Value = spawnPos });
            _entityManager.SetComponentData(heroSpawnedEntity, new Rotation { Value = rotation });
            _entityManager.SetComponentData(heroSpawnedEntity, new LocalToWorld { Value = new float4x4(rotation, spawnPos) });

            var projectileComponent = _entityManager.GetComponentData<EnemyProjectileComponent>(heroSpawnedEntity);
            projectileComponent.damage = GetDamageHero(data);
            projectileComponent.speed = data.speed;
            projectileComponent.radius = data.radiusOfHeroDamage;
            projectileComponent.startPosition = spawnPos;
            // The start is the raised spawnPos and the target is the original ground point, so the
            // projectile moves along math.down() from the set height to the ground.
            projectileComponent.targetPosition = position;
            projectileComponent.direction = math.down();
            _entityManager.SetComponentData(heroSpawnedEntity, projectileComponent);

            _entityManager.SetComponentData(heroSpawnedEntity, new LifeTimeComponent
            {
                lifetime = data.height / data.speed + 0.1f,
                totalLifetime = data.height / data.speed + 0.1f,
                keepAlive = false
            });
            //----------



            _entityManager.SetComponentData(spawnedEntity, new FollowerComponent { entity = heroSpawnedEntity,
                offset = new float3(0, data.areaOfEnemyDamage, 0) });



            // The visual object starts at the raised position and heads for the ground point.
            SpawnRBD(spawnPos, data, position);
        }


        /// <summary>
        /// Uses only the first entry of fallingObjects and does nothing when the list is empty. The
        /// object gets a yaw of a whole number of degrees from 0 to 119, since the int overload of
        /// Random.Range excludes its maximum.
        /// </summary>
        private void SpawnRBD(float3 spawnPosition, TrapData data, float3 position)
        {
            if (data.fallingObjects.Count > 0)
            {
                var randomRDB = data.fallingObjects[0];
                var randomOffset = quaternion.identity;
                randomOffset = math.mul(randomOffset, quaternion.Euler(0f, math.radians(Random.Range(0, 120)), 0f));
                HandleSpawnFallingRDB(randomRDB.fallingEntity, spawnPosition, position, data, data.speed, randomOffset);
            }
        }

        /// <summary>
        /// The prefab is converted on each call. The spawned projectile falls at the trap's speed
        /// toward targetPos and stores the trap ID as an int in its t field.
        /// </summary>
        private void HandleSpawnFallingRDB(GameObject pf, float3 position, float3 targetPos, TrapData data, float speed, quaternion rot )
        {
            var obj = _entityPropProvider.ConvertEntity(pf);
            var spawnedEntity = _entityManager.Instantiate(obj);

            _entityManager.SetComponentData(spawnedEntity, new Translation { Value = position });
            _entityManager.SetComponentData(spawnedEntity, new Rotation { Value = rot });
            _entityManager.SetComponentData(spawnedEntity, new LocalToWorld { Value = new float4x4(rot, position) });

            var projectileComponent = _entityManager.GetComponentData<EnemyProjectileComponent>(spawnedEntity);
            projectileComponent.speed = speed;
            projectileComponent.startPosition = position;
            projectileComponent.targetPosition = targetPos;
            projectileComponent.direction = math.down();
            projectileComponent.t = (int)data.trapID;
            _entityManager.SetComponentData(spawnedEntity, projectileComponent);
        }

        /// <summary>
        /// Runs when a falling object reaches the ground: drops the muzzle effect at ground level
        /// and plays the first falling object's sound. An ID with no manifest data does nothing.
        /// </summary>
        public void ActionOnGroundHit(float3 position, TrapID id)
        {
            var trapID = id;
            var trapData = trapManifest.GetData(trapID);
            if (trapData == null)
            {
                return;
            }

            var spawnPos = position;
            spawnPos.y = 0;
            if (trapData.hasMuzzle)
            {
                var muzzleObj = PoolManager.GetPool(trapData.muzzlePrefab).RetrieveObject(spawnPos, quaternion.identity, null);
                // The pooled muzzle object goes back to its pool after 2 seconds.
                DelayedPoolManager.Instance.AddToPoolLater(muzzleObj, 2f);
            }

            PlayFallingSfx(trapData);
        }

        #region Trap Spawning
        /// <summary>
        /// Only Poison is handled; other IDs spawn nothing.
        /// </summary>
        public void SpawnBreakableTrap(TrapID trapID, float3 position, quaternion rot)
        {
            if (trapID == TrapID.Poison)
            {
                SpawnPoisonTrap(position, rot);
            }
        }
        
        /// <summary>
        /// Spawns hero and enemy poison hitboxes at ground level. The hero hitbox lives actionTime
        /// - 0.5 seconds and the enemy one actionTime seconds, so with actionTime 3 they last 2.5
        /// and 3 seconds. Each changes after additionalDuration.x seconds: the hero side keeps its
        /// prefab's projectile values until then, and the enemy side keeps its discard flags set.
        /// </summary>
        private void SpawnPoisonTrap(float3 position, quaternion rot)
        {
            var trapID = TrapID.Poison;
            var trapData = trapManifest.GetData(trapID);

            var spawnPos = position;
            spawnPos.y = 0;

            //-----Hero
            var playerCastingEntity = playerCastingEntityMaps[(int)trapID];
            var playerEntity = _entityManager.Instantiate(playerCastingEntity);
            
            _entityManager.SetComponentData(playerEntity, new Translation { Value = spawnPos });
            _entityManager.SetComponentData(playerEntity, new Rotation { Value = quaternion.identity });
            _entityManager.SetComponentData(playerEntity, new LocalToWorld { Value = new float4x4(quaternion.identity, spawnPos) });

            // The prefab's LifeTimeComponent is read and edited rather than replaced, so any field
            // not set here keeps its prefab value.
            var playerLifeTime = _entityManager.GetComponentData<LifeTimeComponent>(playerEntity);
            playerLifeTime.totalLifetime = trapData.actionTime - 0.5f;
            playerLifeTime.lifetime = trapData.actionTime - 0.5f;
            playerLifeTime.keepAlive = false;
            _entityManager.SetComponentData(playerEntity, playerLifeTime);

            // The timer callback only queues work on TaskMasterSystem's update. That work first
            // checks that the entity still exists and still has the component, since the entity
            // may have expired during the delay.
            var increaseHeroHitboxTweenTimer = DOTween.To(() => 1f, t => { }, 0f, trapData.additionalDuration.x)
                .OnComplete(() =>
                {
                    _taskMasterSystem.AddUpdateCallback(() =>
                    {
                        if (_entityManager.Exists(playerEntity) && _entityManager.HasComponent<EnemyProjectileComponent>(playerEntity))
                        {
                            var projectileComponent = _entityManager.GetComponentData<EnemyProjectileComponent>(playerEntity);
                            // After the delay, the hero hitbox takes a box shape with level-scaled
                            // damage and the trap's radius.
                            projectileComponent.damageShape = DamageShape.Box;
                            projectileComponent.damage = GetDamageHero(trapData);
                            projectileComponent.radius = trapData.radiusOfHeroDamage;

                            _entityManager.SetComponentData(playerEntity, projectileComponent);
                        }
                    });
                })
                .SetAutoKill(false);
            _doTweenEcsCleaner.AddHandleCleanTween(increaseHeroHitboxTweenTimer);

            //-----Attack enemy entity
            var enemyCastingEntity = enemyCastingEntityMaps[(int)trapID];

            var spawnedEntity = _entityManager.Instantiate(enemyCastingEntity);
            
            _entityManager.SetComponentData(spawnedEntity, new Translation { Value = spawnPos });
            _entityManager.SetComponentData(spawnedEntity, new Rotation { Value = quaternion.identity });
            _entityManager.SetComponentData(spawnedEntity, new LocalToWorld { Value = new float4x4(quaternion.identity, spawnPos) });

            var attackComponent = _entityManager.GetComponentData<AttackComponent>(spawnedEntity);
            attackComponent.damage = GetTrapEnemyDamage(trapData);
            attackComponent.alwayPassthrough = true;
            // The manually, discard and discardBreakable flags start true, and the second timer
            // below clears both discard flags after additionalDuration.x seconds.
            attackComponent.manually = true;
            attackComponent.discard = true;
            attackComponent.discardBreakable = true;
            _entityManager.SetComponentData(spawnedEntity, attackComponent);

            var spawnedLifeTimeComp = _entityManager.GetComponentData<LifeTimeComponent>(spawnedEntity);
            spawnedLifeTimeComp.totalLifetime = trapData.actionTime;
            spawnedLifeTimeComp.lifetime = trapData.actionTime;
            spawnedLifeTimeComp.keepAlive = false;
            spawnedLifeTimeComp.forceClean = true;
            // startTime comes from additionalDuration.y, separate from the x value that both
            // timers use.
            spawnedLifeTimeComp.startTime = trapData.additionalDuration.y;
            _entityManager.SetComponentData(spawnedEntity, spawnedLifeTimeComp);

            // Uses the same delay and the same exists-and-has-component guard as the hero timer
            // above.
            var allowHeroHitboxTweenTimer = DOTween.To(() => 1f, t => { }, 0f, trapData.additionalDuration.x)
                .OnComplete(() =>
                {
                    _taskMasterSystem.AddUpdateCallback(() =>
                    {
                        if (_entityManager.Exists(spawnedEntity) && _entityManager.HasComponent<AttackComponent>(spawnedEntity))
                        {
                            var delayedAttackComponent = _entityManager.GetComponentData<AttackComponent> (spawnedEntity);
                            delayedAttackComponent.discard = false;
                            delayedAttackComponent.discardBreakable = false;
                            _entityManager.SetComponentData(spawnedEntity, delayedAttackComponent);
                        }
                    });
                })
                .SetAutoKill(false);
            _doTweenEcsCleaner.AddHandleCleanTween(allowHeroHitboxTweenTimer);
            

            //-----Muzzle & SFX
            if (trapData.hasMuzzle)
            {
                var muzzleObj = PoolManager.GetPool(trapData.muzzlePrefab).RetrieveObject(spawnPos, quaternion.identity, null);
                DelayedPoolManager.Instance.AddToPoolLater(muzzleObj, 2f);
            }
            if (trapData.hasSound)
            {
                // Played as a throttled one-shot, not through the reference-counted controllable
                // sounds below.
                _soundPlayer.PlayThrottledSFXSound(trapData.soundID);
            }
        }

        /// <summary>
        /// Plays only the first falling object's sound, and nothing when the list is empty.
        /// </summary>
        private void PlayFallingSfx(TrapData data)
        {
            if (data.fallingObjects.Count > 0)
            {
                var randomRDB = data.fallingObjects[0];
                _soundPlayer.PlayThrottledSFXSound(randomRDB.soundId);
            }
        }

        /// <summary>
        /// The enemy hitbox is pitched by trapData.angle.x degrees about its local x axis, while
        /// the hero hitbox keeps the unpitched rot. Both live actionTime seconds.
        /// </summary>
        public void SpawnGargoyleCasting(float3 position, quaternion rot)
        {
            var trapData = trapManifest.GetData(TrapID.Gargoyle);

            var enemyCastingEntity = enemyCastingEntityMaps[(int)TrapID.Gargoyle];

            // With rot on the left of the product, the pitch is applied in rot's local frame.
            var rotation = (UnityEngine.Quaternion)rot * UnityEngine.Quaternion.Euler(trapData.angle.x, 0, 0);

            
            
            //-----Attack enemy entity
            var enemySpawnedEntity = _entityManager.Instantiate(enemyCastingEntity);

            _entityManager.SetComponentData(enemySpawnedEntity, new Translation { Value = position });
            _entityManager.SetComponentData(enemySpawnedEntity, new Rotation { Value = rotation });
            _entityManager.SetComponentData(enemySpawnedEntity, new LocalToWorld { Value = new float4x4(rotation, position) });
            var attackComponent = _entityManager.GetComponentData<AttackComponent>(enemySpawnedEntity);
            attackComponent.damage = GetTrapEnemyDamage(trapData);
            attackComponent.alwayPassthrough = true;
            attackComponent.manually = true;
            _entityManager.SetComponentData(enemySpawnedEntity, attackComponent);

            _entityManager.SetComponentData(enemySpawnedEntity,
                new LifeTimeComponent
                {
                    totalLifetime = trapData.actionTime,
                    lifetime = trapData.actionTime,
                    forceClean = true,
                    keepAlive = false
                });
            //----------



            //-----Hero
            var heroCastingEntity = playerCastingEntityMaps[(int)TrapID.Gargoyle];

            var heroSpawnedEntity = _entityManager.Instantiate(heroCastingEntity);

            _entityManager.SetComponentData(heroSpawnedEntity, new Translation { Value = position });
            _entityManager.SetComponentData(heroSpawnedEntity, new Rotation { Value = rot });
            _entityManager.SetComponentData(heroSpawnedEntity, new LocalToWorld { Value = new float4x4(rot, position) });
            var projectileComponent = _entityManager.GetComponentData<EnemyProjectileComponent>(heroSpawnedEntity);
            projectileComponent.damageShape = DamageShape.Cylinder;
            // No other trap in this class sets notCleanByDist.
            projectileComponent.notCleanByDist = true;
            projectileComponent.damage = GetDamageHero(trapData);
            projectileComponent.radius = trapData.radiusOfHeroDamage;
            _entityManager.SetComponentData(heroSpawnedEntity, projectileComponent);
            _entityManager.SetComponentData(heroSpawnedEntity, new LifeTimeComponent
            {
                keepAlive = false,
                totalLifetime = trapData.actionTime,
                lifetime = trapData.actionTime
            });
            //----------
        }
        #endregion

        #region Trap Update
        /// <summary>
        /// Handles the first map generator's entities. A trap entity gets an optional random start
        /// timer and has its Translation y replaced by posYOffsetWhenSpawn; entities without
        /// TrapComponent are ignored.
        /// </summary>
        private void SetupTrapComponent(Entity entity, FloorPiece floorPiece)
        {
            if (_entityManager.HasComponent<TrapComponent>(entity))
            {
                var component = _entityManager.GetComponentData<TrapComponent>(entity);
                var trapData = trapManifest.GetData(component.trapID);
                // Every placed TrapComponent's trapID needs a manifest entry, since trapData is
                // dereferenced here.
                if (trapData.randomTimeStart)
                {
                    var urandom = URandom.CreateSeeded();
                    // NextFloat includes the lower bound and excludes the upper one, so a
                    // randomTime of 2 gives a timer from 0.15 up to just under 2.
                    component.timer = urandom.NextFloat(0.15f, trapData.randomTime);
                }

                float3 position = _entityManager.GetComponentData<Translation>(entity).Value;
                position.y = trapData.posYOffsetWhenSpawn;
                _entityManager.SetComponentData(entity, new Translation { Value = position });

                _entityManager.SetComponentData(entity, component);
            }
        }

        /// <summary>
        /// Handles the second map generator's entities. The trap component may sit on the spawned
        /// entity itself or on one of its direct children. The first child that exists and has
        /// TrapComponent is used, and an entity matching neither case is left alone.
        /// </summary>
        private void SetUpTrapComponentV2(Entity entity, DungeonGenerator.PropData propData)
        {
            var trapEntity = Entity.Null;
            //First case: Spikes which are single
            if (_entityManager.HasComponent<TrapComponent>(entity))
            {
                trapEntity = entity;
            }
            //Second case: Trap Wall, the actual trap component is on the Child
            else if (_entityManager.HasComponent<Child>(entity))
            {
                var childBuffer = _entityManager.GetBuffer<Child>(entity);
                if (childBuffer.Length > 0)
                {
                    for (var i = 0; i < childBuffer.Length; i++)
                    {
                        var child = childBuffer[i];
                        var childEntity = child.Value;
                        if (_entityManager.Exists(childEntity) && _entityManager.HasComponent<TrapComponent>(childEntity))
                        {
                            trapEntity = childEntity;
                            break;
                        }
                    }
                }
            }

            if (trapEntity != Entity.Null)
            {
                // Each trap found here empties the block object cache. This does not destroy the
                // cached GameObjects, so later AddVectorBlock calls create new ones for any index.
                trapBlockEntityMaps.Clear();

                var urandom = URandom.CreateSeeded();

                // The trap is set up on the entity that holds the trap component, either the root
                // or the child found above.
                if (_entityManager.HasComponent<TrapComponent>(trapEntity))
                {
                    var component = _entityManager.GetComponentData<TrapComponent>(trapEntity);
                    var trapData = trapManifest.GetData(component.trapID);

                    // With inverseSpeed, the speed is rotationSpeed or its negative with even
                    // odds, and a draw of 0.5 or more keeps the positive sign. Without
                    // inverseSpeed, rotateSpeed keeps the value already on the component.
                    if (trapData.inverseSpeed)
                    {
                        float randomValue = UnityEngine.Random.Range(0f, 1f);
                        var currentSpeed = ((randomValue >= 0.5f) ? trapData.rotationSpeed : (trapData.rotationSpeed * -1));
                        component.rotateSpeed = currentSpeed;
                    }

                    if (trapData.randomTimeStart)
                    {
                        // Uses the same random start window as the first handler, from 0.15 up to
                        // randomTime.
                        component.timer = urandom.NextFloat(0.15f, trapData.randomTime);
                    }

                    _entityManager.SetComponentData(trapEntity, component);

                    float3 position = _entityManager.GetComponentData<Translation>(trapEntity).Value;
                    // The y is set absolutely, not added to the current height.
                    position.y = trapData.posYOffsetWhenSpawn;
                    _entityManager.SetComponentData(trapEntity, new Translation { Value = position });
                }
            }
        }        

        /// <summary>
        /// Removes the vector field box at position and hides, without destroying, the block object
        /// cached for this index, if there is one.
        /// </summary>
        public void RemoveVectorBlock(float3 position, int entityInQueryIndex)
        {
            _vectorFieldSystem.RemoveBoxBlockV2(new Vector2Int(99, 99), position);
            
            if (trapBlockEntityMaps.TryGetValue(entityInQueryIndex, out var obj))
            {
                obj.SetActive(false);
            }
        }

        /// <summary>
        /// Adds a box sized float3(0.25, 2, 0.25) to the vector field at position. It then shows
        /// the block object cached for this index or, the first time, instantiates the trap's block
        /// prefab under the map transform and caches it. A trap with no block prefab changes only
        /// the vector field.
        /// </summary>
        public void AddVectorBlock(float3 position, int entityInQueryIndex, TrapID trapID)
        {
            _vectorFieldSystem.AddBoxBlock(new Vector2Int(99, 99), position, new float3(0.25f, 2f, 0.25f), Vector3.zero, Vector3.zero);

            if (trapBlockEntityMaps.TryGetValue(entityInQueryIndex, out var obj))
            {
                obj.SetActive(true);
            }
            else
            {
                var createdTrapPbs = trapManifest.GetTrapBlockPrefab(trapID);
                if (createdTrapPbs != null)
                {
                    var createdTrap = Instantiate(createdTrapPbs, _mapGeneratorV2.MapTransform);
                    createdTrap.transform.position = position;
                    trapBlockEntityMaps[entityInQueryIndex] = createdTrap;
                }
            }
        }

        /// <summary>
        /// Shares one controllable sound per trap type among all callers. The first call during
        /// GAME_PLAY starts the sound and records count 1, and each later call adds 1 and returns
        /// the same id without starting another. Two calls therefore leave count 2 and one sound
        /// playing. Outside GAME_PLAY nothing is recorded and 0 is returned.
        /// </summary>
        public int ControllableSound(GameSoundID soundID, bool loop, TrapID trapID)
        {
            if (soundDict.TryGetValue(trapID, out TrapSound trapSound))
            {
                int newCount = trapSound.count + 1;
                int id = trapSound.soundId;
                soundDict[trapID] = new TrapSound { count = newCount, soundId = id };
                return id;
            }
            int soundId = 0;
            if (GameStateMachine.Instance.CurrentStateID == StateID.GAME_PLAY)
            {
                soundId = _soundPlayer.PlayControllableSFXSound(soundID, loop, 0.2f, 0.2f);
                soundDict[trapID] = new TrapSound { count = 1, soundId = soundId };
                return soundId;
            }
            return soundId;
        }

        /// <summary>
        /// Releases one hold on the trap type's sound, which is stopped and removed only when the
        /// count reaches 0. With count 2, the first call leaves count 1 and the sound still
        /// playing, and the second stops it. IDs with no entry, including ones whose
        /// ControllableSound ran outside GAME_PLAY, are ignored.
        /// </summary>
        public void StopSound(TrapID trapID)
        {
            if (soundDict.TryGetValue(trapID, out TrapSound trapSound))
            {
                int count = trapSound.count;
                int id = trapSound.soundId;

                count--;
                if (count <= 0)
                {
                    _soundPlayer.StopSound(id);
                    soundDict.Remove(trapID);
                }
                else
                {
                    soundDict[trapID] = new TrapSound { soundId = id, count = count };
                }
            }
        }

        /// <summary>
        /// Pauses every sound tracked in soundDict but keeps the entries, so UnPauseGameHandle can
        /// resume the same ids.
        /// </summary>
        private void PauseGameHandle()
        {
            foreach (var sound in soundDict)
            {
                if (soundDict.TryGetValue(sound.Key, out TrapSound trapSound))
                {
                    int id = trapSound.soundId;
                    _soundPlayer.PauseSound(id, isUnpause: false);
                }
            }
        }

        /// <summary>
        /// Resumes every tracked sound by calling PauseSound with isUnpause true.
        /// </summary>
        private void UnPauseGameHandle()
        {
            foreach (var sound in soundDict)
            {
                if (soundDict.TryGetValue(sound.Key, out TrapSound trapSound))
                {
                    int id = trapSound.soundId;
                    _soundPlayer.PauseSound(id, isUnpause: true);
                }
            }
        }

        /// <summary>
        /// On game over, exit or main menu, every tracked sound is stopped and the table emptied.
        /// Later StopSound calls for these traps are then ignored, and the next ControllableSound
        /// starts a new sound.
        /// </summary>
        private void HandleStateEnter(StateID stateID)
        {
            if (stateID == StateID.GAME_OVER || stateID == StateID.GAME_EXIT || stateID == StateID.MAIN_MENU)
            {
                foreach (var sound in soundDict)
                {
                    if (soundDict.TryGetValue(sound.Key, out TrapSound trapSound))
                    {
                        int id = trapSound.soundId;
                        _soundPlayer.StopSound(id);
                    }
                }
                // The clear runs after the loop, since removing entries while enumerating the
                // dictionary would throw.
                soundDict.Clear();
            }
        }

        /// <summary>
        /// Entering InActionGame stops and removes every tracked sound in the same way, so no trap
        /// sound carries over into the new action game.
        /// </summary>
        private void HandleChangeState(MasterGameState masterGameState)
        {
            if (masterGameState == MasterGameState.InActionGame)
            {
                foreach (var sound in soundDict)
                {
                    if (soundDict.TryGetValue(sound.Key, out TrapSound trapSound))
                    {
                        int id = trapSound.soundId;
                        _soundPlayer.StopSound(id);
                    }
                }
                soundDict.Clear();
            }
        }

        /// <summary>
        /// Throttled one-shot playback, not tracked in soundDict and not touched by the pause
        /// handlers here.
        /// </summary>
        public void PlaySoundSFX(GameSoundID soundID)
        {
            _soundPlayer.PlayThrottledSFXSound(soundID);
        }
        #endregion
    }
}
