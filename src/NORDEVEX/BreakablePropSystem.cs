/*
 * Turns props broken by hits into debris and loot. Each update, OnUpdate scans
 * BreakablePropComponent on the main thread, flags newly broken props so each is queued once, and
 * records the prop entity and a SpawnPropInfo in two persistent lists. When either list has
 * entries, it registers HandleJobComplete with TaskMasterSystem against the frame's Dependency.
 * That callback runs SpawnProps, which strips colliders from the broken props, hands them to the
 * prop manager, and spawns pickups or scattered bomb barrels from the prefabs converted in
 * OnCreate. SpawnProps then clears both lists; the lists and hash maps live from OnCreate until
 * OnDestroy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NORDEVEX;
using DG.Tweening;
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Jobs;
using Unity.Mathematics;
using Unity.Physics;
using Unity.Rendering;
using Unity.Transforms;
using VContainer;
using Random = Unity.Mathematics.Random;

namespace NORDEVEX
{
    
    public class BreakablePropSystem : SystemBase
    {
        EndSimulationEntityCommandBufferSystem _endSimCmdBufferSystem;
        UCCleanSystem _ucCleanSystem;
        TaskMasterSystem _taskMasterSystem;
        BlobAssetStore _blobAssetStore;

        Entity brokenEntityPrefab;
        /// <summary>
        /// Converted entity prefab per (int)BreakableEntityType; a type whose prop has no prefab
        /// has no entry here.
        /// </summary>
        NativeParallelHashMap<int, Entity> pickupPrefabs;
        /// <summary>
        /// Source GameObject localScale per type, reused for NonUniformScale and LocalToWorld on
        /// spawned pickups.
        /// </summary>
        NativeParallelHashMap<int, float3> pickupPrefabScales;
        float3 _itemScale;
        EntityPropManifest entityPropManifest;
        /// <summary>
        /// One entry per prop broken since the last SpawnProps; filled in OnUpdate and cleared at
        /// the end of SpawnProps.
        /// </summary>
        NativeList<SpawnPropInfo> _internalPropBuffer;
        /// <summary>
        /// Filled in step with _internalPropBuffer, so both lists always hold the same number of
        /// entries.
        /// </summary>
        NativeList<Entity> _brokenPropBuffer;
        
        ISoundPlayer _soundPlayer;
        IGameStateProvider _gameStateProvider;
        IBreakablePlotter _breakablePlotter;
        IBreakableEntityProvider _breakableEntityProvider;
        IBreakablePropManager _breakablePropManager;
        ILevelLayoutProvider _levelLayoutProvider;
        ScriptedShotConfigManifest _scritpedShotConfigManifest;

        private bool randomBreakableRotation = true;

        Queue<Sequence> _shakeQueue = new Queue<Sequence>();

        /// <summary>
        /// Releases the conversion blob store and the four Persistent containers allocated in
        /// OnCreate.
        /// </summary>
        protected override void OnDestroy()
        {
            _blobAssetStore.Dispose();

            pickupPrefabs.Dispose();
            pickupPrefabScales.Dispose();
            _internalPropBuffer.Dispose();
            _brokenPropBuffer.Dispose();
        }

        protected override void OnCreate()
        {
            _endSimCmdBufferSystem = World.GetOrCreateSystem<EndSimulationEntityCommandBufferSystem>();
            _ucCleanSystem = World.GetOrCreateSystem<UCCleanSystem>();
            _taskMasterSystem = World.GetOrCreateSystem<TaskMasterSystem>();
            _blobAssetStore = new BlobAssetStore();
            _internalPropBuffer = new NativeList<SpawnPropInfo>(16, Allocator.Persistent);
            _brokenPropBuffer = new NativeList<Entity>(16, Allocator.Persistent);
            pickupPrefabs = new NativeParallelHashMap<int, Entity>(16, Allocator.Persistent);
            pickupPrefabScales = new NativeParallelHashMap<int, float3>(16, Allocator.Persistent);

            // Services are resolved once here and kept for the system's lifetime.
            var container = CoreLifetimeScope.SharedContainer;
            _soundPlayer = container.Resolve<ISoundPlayer>();
            _gameStateProvider = container.Resolve<IGameStateProvider>();
            _breakableEntityProvider = container.Resolve<IBreakableEntityProvider>();
            _breakablePropManager = container.Resolve<IBreakablePropManager>();
            _levelLayoutProvider = container.Resolve<ILevelLayoutProvider>();
            _scritpedShotConfigManifest = UnityEngine.Resources.Load<ScriptedShotConfigManifest>("Manifests/ScriptedShotConfigManifest");

            // One converted pickup prefab (and its authored scale) per breakable entity type, as
            // the entity provider maps the type to a prop.
            entityPropManifest = UnityEngine.Resources.Load<EntityPropManifest>("Manifests/EntityPropManifest");
            // Conversion shares _blobAssetStore, which is why the store is kept until OnDestroy
            // rather than disposed after this loop.
            var settings = GameObjectConversionSettings.FromWorld(World.DefaultGameObjectInjectionWorld, _blobAssetStore);
            foreach (BreakableEntityType type in Enum.GetValues(typeof(BreakableEntityType)))
            {
                // Enum.GetValues repeats a value when two names share it, and Add would fail on
                // the duplicate key, so already-converted types are skipped.
                if (pickupPrefabs.ContainsKey((int)type)) continue;
                var go = entityPropManifest.GetPrefab(_breakableEntityProvider.GetBreakableEntityTypeData(type).propID);
                if (go == null) continue;
                pickupPrefabs.Add((int)type, GameObjectConversionUtility.ConvertGameObjectHierarchy(go, settings));
                pickupPrefabScales.Add((int)type, go.transform.localScale);
            }
        }

        /// <summary>
        /// Props the hits broke this frame (isBroken, not yet handled) are marked isBreakProp and
        /// queued; after the frame's jobs their remains break apart and breakable entities spawn
        /// their loot (SpawnProps).
        /// </summary>
        protected override void OnUpdate()
        {
            // Entities.ForEach captures these locals rather than the system's fields; both refer
            // to the same persistent lists.
            var brokenProps = _brokenPropBuffer;
            var spawnInfos = _internalPropBuffer;
            Entities.ForEach((Entity entity, ref BreakablePropComponent prop, ref Translation translation, ref Rotation rotation) =>
            {
                // isBreakProp marks a broken prop as already queued, so later frames skip it
                // instead of spawning its loot again.
                if (!prop.isBroken || prop.isBreakProp) return;
                prop.isBreakProp = true;
                brokenProps.Add(entity);
                spawnInfos.Add(new SpawnPropInfo
                {
                    isBreakableEntity = prop.isBreakableEntity,
                    breakableEntityType = prop.type,
                    propID = prop.breakPropID,
                    position = translation.Value,
                    rotation = rotation.Value,
                    parameters = prop.parameters
                });
            }).WithoutBurst().Run();
            // The callback is registered only when something was queued, so SpawnProps does no
            // work on quiet frames.
            if (_brokenPropBuffer.Length > 0 || _internalPropBuffer.Length > 0)
                _taskMasterSystem.AddJobHandleForProducer(Dependency, HandleJobComplete);
        }

        private void HandleJobComplete()
        {
            SpawnProps();
        }

        /// <summary>
        /// Scatters bomb barrels around the broken prop; each bomb starts at the prop and gets a
        /// ScriptedShotComponent aimed at a landing point inside the level rect.
        /// </summary>
        private void SpawnBarrelBombs(in SpawnPropInfo spawnInfo, int additionalBombCount = 0)
        {
            var entityManager = EntityManager;
            var levelRect = _levelLayoutProvider.GetLevelLayoutRect();
            var rand = _breakablePropManager.BombScatterRadiusRange;

            var parameter = new BombScatterParameterUnpacker(spawnInfo.parameters);
            // For example, a BombCount of 2 with one extra bomb from the Barrel_Random path yields
            // 3 bombs.
            var bombCount = parameter.BombCount + additionalBombCount;
            
            int maxTry = bombCount;
            // The circle is cut into bombCount equal sectors: with 4 bombs, angleTerm is π/2 and
            // sector 1 covers [π/2, π). A sector is removed once a bomb lands in it, so bombs from
            // one call spread to different sectors. With zero bombs, the division is never used
            // because the loop below does not run.
            var angleTerm = math.PI2 / maxTry;
            var outAreaList = Enumerable.Range(0, maxTry).ToList();
            
            // generate random circle range
            for (int i = 0; i < bombCount; i++)
            {
                var destination = spawnInfo.position;
                // Every bomb uses the Barrel_Random prefab and scale, whatever the prop's own
                // type.
                Entity weapon = entityManager.Instantiate(pickupPrefabs[(int)BreakableEntityType.Barrel_Random]);
                var rng = VectorKit.GetRandom(weapon, spawnInfo.position);
                float heightOffset = 0.3f;

                entityManager.SetComponentData(weapon, new Rotation()
                {
                    Value = quaternion.Euler(x: 0, y: rng.NextFloat(-math.PI, math.PI), z: 0)
                });

                var result = false;
                var needScale = 3;
                // Up to three passes over the remaining sectors, each sampling a fresh angle and
                // radius per sector; the first sample inside the level wins.
                while (needScale > 0)
                {
                    foreach (var index in outAreaList)
                    {
                        var baseAngle = index * angleTerm;
                        var nextAngle = (index + 1) * angleTerm;
                        
                        var randAngle = rng.NextFloat(baseAngle, nextAngle);
                        // X and Z radii are drawn separately from BombScatterRadiusRange (x = min,
                        // y = max), so the landing spread is elliptical rather than a ring.
                        var randXDist = rng.NextFloat(rand.x, rand.y);
                        var randYDist = rng.NextFloat(rand.x, rand.y);
                        destination = spawnInfo.position + new float3(math.cos(randAngle) * randXDist, heightOffset,
                            math.sin(randAngle) * randYDist);
                        // check out of map
                        if (levelRect.x <= destination.x && levelRect.y <= destination.z && destination.x < levelRect.x+levelRect.z && destination.z < levelRect.y+levelRect.w)
                        {
                            result = true;
                            outAreaList.Remove(index);
                            break;
                        }
                    }

                    if (result) break;

                    needScale--;
                    // After the third failed pass, the last sampled point is clamped onto the rect
                    // instead of being dropped.
                    if (needScale == 0) destination.xz = math.clamp(destination.xz, levelRect.xy, levelRect.xy + levelRect.zw);
                }

                // The bomb spawns 0.3 above the broken prop; the landing point reaches it only
                // through ScriptedShotComponent.destination.
                entityManager.SetComponentData(weapon, new Translation
                {
                    Value = spawnInfo.position + new float3(0f, heightOffset, 0f)
                });

                entityManager.AddComponentData(weapon, new NonUniformScale()
                {
                    Value = pickupPrefabScales[(int)BreakableEntityType.Barrel_Random]
                });
                
                // LocalToWorld is written from the prop's unoffset position and rotation plus the
                // prefab scale, independent of the Translation and Rotation set above.
                entityManager.SetComponentData(weapon, new LocalToWorld
                {
                    Value = float4x4.TRS(spawnInfo.position, spawnInfo.rotation, pickupPrefabScales[(int)BreakableEntityType.Barrel_Random])
                });
                
                var findDist = math.distance(destination.xz, spawnInfo.position.xz);
                var findShotType = new List<StreamAnimationType>();
                // Collects every shot type in the inclusive manifest range whose
                // allowDistanceRange [x, y) contains the throw distance; one of these is picked
                // uniformly below.
                for (var shotType = _scritpedShotConfigManifest.shotTypeRangeStart; shotType <= _scritpedShotConfigManifest.shotTypeRangeEnd; shotType++)
                {
                    var defaultShot = _scritpedShotConfigManifest.GetShotInfo(shotType);
                    if (defaultShot.HasValue && defaultShot.Value.allowDistanceRange.x <= findDist && findDist < defaultShot.Value.allowDistanceRange.y)
                        findShotType.Add(shotType);
                }
                // A bomb gets ScriptedShotComponent and BombDamageComponent only when at least one
                // shot type matched its distance.
                if (findShotType.Count == 0);
                else
                {
                    var selectedType = findShotType[rng.NextInt(0,findShotType.Count)];
                    var selectedShot = _scritpedShotConfigManifest.GetShotInfo(selectedType);
                    if (selectedShot.HasValue)
                    {
                        // Distance is mapped onto 0..1 against the maximum scatter radius. For
                        // example, a maximum of 4 and a distance of 3 give 0.75, and each curve is
                        // evaluated there to blend its range.
                        var distanceLerpFactor = math.remap(0f, rand.y, 0f, 1f, findDist);
                        var selectedAngle = math.lerp(selectedShot.Value.angleRange.x, selectedShot.Value.angleRange.y,
                            selectedShot.Value.angleByDistanceCurve.Evaluate(distanceLerpFactor));
                        var selectedForce = math.lerp(selectedShot.Value.forceRange.x, selectedShot.Value.forceRange.y,
                            selectedShot.Value.forceByDistanceCurve.Evaluate(distanceLerpFactor));
                        var selectedSpeed = math.lerp(selectedShot.Value.rotationSpeedRange.x, selectedShot.Value.rotationSpeedRange.y,
                            selectedShot.Value.rotationSpeedByDistanceCurve.Evaluate(distanceLerpFactor));
                        var selectedGravity = math.lerp(selectedShot.Value.gravityRange.x, selectedShot.Value.gravityRange.y,
                            selectedShot.Value.gravityByDistanceCurve.Evaluate(distanceLerpFactor));
                        // The manifest angle is in degrees and is stored in radians.
                        entityManager.AddComponentData(weapon, new ScriptedShotComponent()
                        {
                            destination = destination,
                            rotationSpeed = selectedSpeed,
                            force = selectedForce,
                            angle = math.radians(selectedAngle),
                            animationType = (int)selectedType,
                            gravity = selectedGravity,
                            state = ScriptedShotState.Ready
                        });
                    }
                    
                    entityManager.AddComponentData(weapon, new BombDamageComponent()
                    {
                        damageToEnemy = parameter.DamageDealToEnemy,
                        damageToHero = parameter.DamageDealToHero,
                    });
                }
            }
        }

        /// <summary>
        /// Chooses the final loot type for a broken breakable, then instantiates and places it
        /// according to that type.
        /// </summary>
        private void SpawnBreakableEntity(in SpawnPropInfo spawnInfo)
        {
            // The prop manager is notified of every broken breakable, before any type-specific
            // handling.
            _breakablePropManager.HandleBarrelBroken(spawnInfo.position);
            var type = spawnInfo.breakableEntityType;
            if (type == BreakableEntityType.Random)
            {
                type = _breakableEntityProvider.GetRandomType();
            }
            else if (type == BreakableEntityType.Barrel_Random)
            {
                // Barrel_Random always scatters bombs. A Barrel_Bomb roll adds one extra bomb and
                // spawns nothing else; any other roll scatters the normal bomb count and then
                // spawns the rolled type as well.
                var subType = _breakableEntityProvider.GetRandomType();
                // replace barrel
                if (subType == BreakableEntityType.Barrel_Bomb)
                {
                    SpawnBarrelBombs(in spawnInfo, 1);
                    return;
                }
                else
                {
                    SpawnBarrelBombs(in spawnInfo);
                    type = subType;
                }
            }
            else if (type == BreakableEntityType.ItemBarrelWood)
            {
                // The barrel item's chest bursts into the bombs its parameters hold.
                SpawnBarrelBombs(in spawnInfo);
                return;
            }
            
            var entityManager = EntityManager;
            // The type must have an entry in pickupPrefabs from OnCreate, so prefab-less types
            // cannot reach this point.
            var pickupPrefab = pickupPrefabs[(int)type];
            float attractDistance = 0f;
            attractDistance = _breakableEntityProvider.GetAttractDistance(type);
            var heightOffset = 0.75f;
            // Small coins spawn as a single pickup just above the ground with a random yaw; the
            // attractor range is overridden only when the provider gives a positive distance.
            if (type == BreakableEntityType.Coin_Bullion || type == BreakableEntityType.Coin_Stone || type == BreakableEntityType.Coin_Bronze)
            {
                var pickup = entityManager.Instantiate(pickupPrefab); // please not using ecb.Instantiate. it's broken UnityCompositeScaleSystem
                heightOffset = 0.1f;
                var rng = VectorKit.GetRandom(pickup, spawnInfo.position);
                entityManager.SetComponentData(pickup, new Rotation()
                {
                    Value = quaternion.Euler(x: 0, y: rng.NextFloat(-math.PI, math.PI), z: 0)
                });

                entityManager.SetComponentData(pickup, new Translation()
                {
                    Value = spawnInfo.position + new float3(0f, heightOffset, 0f)
                });

                entityManager.SetComponentData(pickup, new LocalToWorld
                {
                    Value = float4x4.TRS(spawnInfo.position, spawnInfo.rotation, pickupPrefabScales[(int)type])
                });
                if (attractDistance > 0) if (entityManager.HasComponent<AttractorComponent>(pickup))
                {
                    var attractor = entityManager.GetComponentData<AttractorComponent>(pickup);
                    attractor.attractDistance = attractDistance;
                    entityManager.SetComponentData(pickup, attractor);
                }
            }
            else if (type == BreakableEntityType.Coin_Gold)
            {
                // Gold spawns GetNumberGold pickups stacked 0.1 apart: with 3 gold, the heights
                // are 0, 0.1 and 0.2 above the prop.
                var gold = _breakablePropManager.GetNumberGold;
                for (int i = 0; i < gold; i++)
                {
                    heightOffset = 0.1f * i;
                    var pickup = entityManager.Instantiate(pickupPrefab);
                    var rng = VectorKit.GetRandom(pickup, spawnInfo.position);
                    entityManager.SetComponentData(pickup, new Rotation()
                    {
                        Value = quaternion.Euler(x: 0, y: rng.NextFloat(-math.PI, math.PI), z: 0)
                    });

                    entityManager.SetComponentData(pickup, new Translation()
                    {
                        Value = spawnInfo.position + new float3(0f, heightOffset, 0f)
                    });

                    entityManager.SetComponentData(pickup, new LocalToWorld
                    {
                        Value = float4x4.TRS(spawnInfo.position, spawnInfo.rotation, pickupPrefabScales[(int)type])
                    });
                    if (attractDistance > 0) if (entityManager.HasComponent<AttractorComponent>(pickup))
                    {
                        var attractor = entityManager.GetComponentData<AttractorComponent>(pickup);
                        attractor.attractDistance = attractDistance;
                        entityManager.SetComponentData(pickup, attractor);
                    }
                }
            }
            else if (type == BreakableEntityType.Barrel_Bomb)
            {
                var pickup = entityManager.Instantiate(pickupPrefab);
                heightOffset = 1f;
                var rng = VectorKit.GetRandom(pickup, spawnInfo.position);
                entityManager.SetComponentData(pickup, new Rotation()
                {
                    Value = quaternion.Euler(x: 0, y: rng.NextFloat(-math.PI, math.PI), z: 0)
                });

                entityManager.SetComponentData(pickup, new Translation()
                {
                    Value = spawnInfo.position + new float3(0f, heightOffset, 0f)
                });
                
                entityManager.AddComponentData(pickup, new NonUniformScale()
                {
                    Value = pickupPrefabScales[(int)type]
                });
                
                entityManager.SetComponentData(pickup, new LocalToWorld
                {
                    Value = float4x4.TRS(spawnInfo.position, spawnInfo.rotation, pickupPrefabScales[(int)type])
                });

                _breakablePropManager.SpawnLootRay(pickup, spawnInfo.position, type);
            }
            else
            {
                var pickup = entityManager.Instantiate(pickupPrefab);
                entityManager.SetComponentData(pickup, new Translation()
                {
                    Value = spawnInfo.position + new float3(0f, heightOffset, 0f)
                });
                var rotation = (quaternion)_breakableEntityProvider.GetBreakableEntityTypeData(type).rotation;
                if (_breakableEntityProvider.GetBreakableEntityTypeData(type).permanentRotation)
                    entityManager.SetComponentData(pickup, new Rotation()
                    {
                        Value = rotation
                    });

                entityManager.SetComponentData(pickup, new LocalToWorld
                {
                    Value = float4x4.TRS(spawnInfo.position, spawnInfo.rotation, pickupPrefabScales[(int)type])
                });

                // Spinning starts from whatever Rotation the pickup now has, so it includes the
                // permanent rotation when one was applied.
                if (entityManager.HasComponent<SpinningComponent>(pickup))
                {
                    var spins = entityManager.GetComponentData<SpinningComponent>(pickup);
                    spins.startRots = entityManager.GetComponentData<Rotation>(pickup).Value;
                    entityManager.SetComponentData(pickup, spins);
                }

                if (entityManager.HasComponent<AttractorComponent>(pickup))
                {
                    var attractor = entityManager.GetComponentData<AttractorComponent>(pickup);
                    if (attractDistance > 0f)
                    {
                        attractor.attractDistance = attractDistance;
                    }
                    // The attractor's additionParameters.y receives the 0.75 spawn height, and
                    // this happens even when no attract distance is set.
                    attractor.additionParameters.y = heightOffset;
                    entityManager.SetComponentData(pickup, attractor);
                }

                _breakablePropManager.SpawnLootRay(pickup, spawnInfo.position, type);
            }
        }

        /// <summary>
        /// Runs after the frame's jobs complete. It first retires the broken props, then spawns
        /// loot for queued breakable entities, and finally empties both buffers for the next frame.
        /// </summary>
        private void SpawnProps()
        {
            var entityManager = EntityManager;
            var componentType = new ComponentTypes(typeof(PhysicsCollider));

            // 깨졌던 프랍 fadeOut 및 BreakProp 초기화. 제거.
            foreach (var entity in _brokenPropBuffer)
            {
                // Removing PhysicsCollider takes the broken prop out of the physics world before
                // the prop manager handles its break visuals.
                entityManager.RemoveComponent(entity, componentType);

                _breakablePropManager.SpawnBreakProp(entity);
            }

            // 스폰할 대상 읽어서 스폰.
            foreach (var spawnInfo in _internalPropBuffer)
            {
                // Entries from props that are not breakable entities only produce break visuals
                // and spawn no loot.
                if (spawnInfo.isBreakableEntity)
                {
                    SpawnBreakableEntity(spawnInfo);
                }
            }

            // Clearing keeps the lists' capacity for reuse, so later frames add to them without
            // reallocating.
            _brokenPropBuffer.Clear();
            _internalPropBuffer.Clear();
        }
    }
}
