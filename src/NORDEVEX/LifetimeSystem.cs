/*
 * Drives per-entity lifetimes on worker threads, then finishes the expiry work that needs the main
 * thread. OnCreate turns the manifest's birth props into prefab entities keyed by prop id. Each
 * OnUpdate runs a parallel job that counts every LifeTimeComponent down, fills three lists and a
 * queue, and writes spawns and destroys to the end-of-simulation command buffer.
 * HandleJobComplete, registered with TaskMasterSystem against the job's handle, then reads those
 * lists. It hands break props, item bombs and pulsating bombs to the breakable prop manager, and
 * it starts particle clean-up or alpha fades with DOTween. Every tween is registered with the
 * tween cleaner, which the system calls at end of level.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Jobs;
using Unity.Mathematics;
using Unity.Transforms;
using UnityEngine;
using VContainer;
using Object = System.Object;

namespace NORDEVEX
{
    public class LifetimeSystem : SystemBase
    {
        /// <summary>
        /// Its command buffer runs the job's instantiations and destroys; OnUpdate registers the
        /// job handle with it so playback waits for the job.
        /// </summary>
        private EndSimulationEntityCommandBufferSystem _endSimCmdBufferSystem;
        /// <summary>
        /// Gets the job handle along with HandleJobComplete, and schedules the deferred callbacks
        /// that tween completions set up.
        /// </summary>
        private TaskMasterSystem _taskMasterSystem;
        /// <summary>
        /// Holds the blob assets made while converting birth prefabs; it is disposed only in
        /// OnDestroy.
        /// </summary>
        private BlobAssetStore _blobAssetStore;
        /// <summary>
        /// Maps an EntityPropID cast to int to the converted prefab entity spawned at death; the
        /// job and HandleBombItemExplo both look prefabs up here.
        /// </summary>
        private NativeParallelHashMap<int, Entity> entityMap;
        /// <summary>
        /// Entities whose lifetime ended with useDifferentClean set; they are kept alive and
        /// checked as breakable props once the job completes.
        /// </summary>
        private NativeList<Entity> entityBuffer;
        private IBreakablePropManager _breakablePropManager;
        private IDOTweenECSCleaner _doTweenEcsCleaner;
        /// <summary>
        /// Item bombs whose birth spawn is deferred to the main thread, each with the prop to spawn
        /// and the break id to set up.
        /// </summary>
        private NativeList<ItemInfo> itemEntityBuffer;
        /// <summary>
        /// Entities whose near-expiry command asked for the bomb pulsating effect.
        /// </summary>
        private NativeList<Entity> itemBombPulsatingBuffer;

        public struct AfterLifetimeCommand
        {
            public AfterLifetimeCommandType commandType;
            public EnemyID enemyID;
            public float3 position;
        }

        /// <summary>
        /// Clean requests from the job, drained in HandleJobComplete in the order they were
        /// enqueued.
        /// </summary>
        private NativeQueue<LifetimeTrigger> _triggerQueue;
        private IGameStateProvider _gameStateProvider;

        /// <summary>
        /// Allocates every persistent container with zero capacity; OnUpdate grows the lists before
        /// each job. Birth prefabs are converted once here, so only props listed in
        /// lifetimeBirthProps that have a prefab can be spawned at death.
        /// </summary>
        protected override void OnCreate()
        {
            _endSimCmdBufferSystem = World.GetOrCreateSystem<EndSimulationEntityCommandBufferSystem>();
            _taskMasterSystem = World.GetOrCreateSystem<TaskMasterSystem>();
            _breakablePropManager = CoreLifetimeScope.SharedContainer.Resolve<IBreakablePropManager>();
            entityBuffer = new NativeList<Entity>(0, Allocator.Persistent);
            itemEntityBuffer = new NativeList<ItemInfo>(0, Allocator.Persistent);
            itemBombPulsatingBuffer = new NativeList<Entity>(0, Allocator.Persistent);
            _triggerQueue = new NativeQueue<LifetimeTrigger>(Allocator.Persistent);
            _doTweenEcsCleaner = CoreLifetimeScope.SharedContainer.Resolve<IDOTweenECSCleaner>();

            //Preload birth Prop in Manifest
            var entityPropManifest = Resources.Load<EntityPropManifest>("Manifests/EntityPropManifest");
            _blobAssetStore = new BlobAssetStore();
            var settings = GameObjectConversionSettings.FromWorld(World.DefaultGameObjectInjectionWorld, _blobAssetStore);
            entityMap = new NativeParallelHashMap<int, Entity>(0, Allocator.Persistent);

            
            foreach (var prop in entityPropManifest.lifetimeBirthProps)
            {
                // Props without a prefab are skipped, so enMap.ContainsKey fails for them and a
                // death birth is quietly left out.
                var go = entityPropManifest.GetPrefab(prop);
                if (go != null)
                {
                    entityMap.Add((int)prop,GameObjectConversionUtility.ConvertGameObjectHierarchy(go, settings));
                }
            }
            _gameStateProvider = CoreLifetimeScope.SharedContainer.Resolve<IGameStateProvider>();
        }

        /// <summary>
        /// Frees every native container and the blob store made in OnCreate; the queue and lists
        /// must not be used after this.
        /// </summary>
        protected override void OnDestroy()
        {
            _blobAssetStore.Dispose();
            entityMap.Dispose();
            entityBuffer.Dispose();
            itemEntityBuffer.Dispose();
            itemBombPulsatingBuffer.Dispose();
            _triggerQueue.Dispose();
        }

        /// <summary>
        /// Sizes the buffers, then schedules one parallel job over all lifetime entities. That job
        /// decides, per entity, whether to skip it, destroy it, spawn a birth prop, or pass it to
        /// main-thread handling.
        /// </summary>
        protected override void OnUpdate()
        {
            float dt = Time.DeltaTime;
            var ecb = _endSimCmdBufferSystem.CreateCommandBuffer().AsParallelWriter();
            var enMap = entityMap;
            bool isEndOfLevel = _gameStateProvider.IsEndOfLevelState;
            // Each lifetime entity appends at most one item to each list per update. The lists are
            // therefore sized to the entity count, because AddNoResize from parallel threads
            // cannot grow them.
            var lifetimeEntityQuery = this.GetEntityQuery(typeof(LifeTimeComponent));
            int lifeTimeComponentCount = lifetimeEntityQuery.CalculateEntityCount();
            if (lifeTimeComponentCount > entityBuffer.Capacity)
            {
                entityBuffer.Capacity = lifeTimeComponentCount;
            }
            if (lifeTimeComponentCount > itemEntityBuffer.Capacity)
            {
                itemEntityBuffer.Capacity = lifeTimeComponentCount;
            }
            if (lifeTimeComponentCount > itemBombPulsatingBuffer.Capacity)
            {
                itemBombPulsatingBuffer.Capacity = lifeTimeComponentCount;
            }
            
            // Parallel writers are the only way the job can append. They rely on the capacities
            // set just above.
            var enBuffer = entityBuffer.AsParallelWriter();
            var itemBuffer = itemEntityBuffer.AsParallelWriter();
            var itemBombBuffer = itemBombPulsatingBuffer.AsParallelWriter();
            var triggerQueue = _triggerQueue.AsParallelWriter();

            // Tweens are cleaned before the job is scheduled, at the start of the update that sees
            // end-of-level state.
            if (isEndOfLevel)
            {
                _doTweenEcsCleaner.HandleCleanTween();
            }

            Entities
                .ForEach((Entity en, int entityInQueryIndex, ref LifeTimeComponent lt, ref Translation trans, ref Rotation rot) =>
                {
                    // Kept-alive entities are frozen: the timer does not count and no command
                    // fires. useDifferentClean sets this flag, so those entities are handled once
                    // only.
                    if(lt.keepAlive) return;
                    // At end of level, forceClean entities are destroyed at once, whatever time
                    // they have left, with no birth spawn or clean effect.
                    if (isEndOfLevel && lt.forceClean)
                    {
                        ecb.DestroyEntity(entityInQueryIndex,en);
                        return;
                    }
                    
                    lt.lifetime -= dt;
                    // Fires once, after startTime seconds have passed. For example, totalLifetime
                    // 5 and startTime 2 fire when lifetime drops to 3 or below. The command is
                    // then reset to None so it does not repeat.
                    if (lt.commandNearLifeTimeExpire != AfterLifetimeCommandType.None && lt.lifetime <= lt.totalLifetime - lt.startTime)
                    {
                        if (lt.commandNearLifeTimeExpire == AfterLifetimeCommandType.ItemBombPulsating)
                        {
                            itemBombBuffer.AddNoResize(en);
                        }
                        
                        lt.commandNearLifeTimeExpire = AfterLifetimeCommandType.None;
                    }

                    // Starts the fade startTime seconds before expiry. With startTime 2, it fires
                    // once lifetime is 2 or less. cleanType becomes None so the trigger is queued
                    // only once. The entity keeps counting down and is destroyed at zero by the
                    // default path below.
                    if (lt.cleanType == CleanType.FadeAlphaColorLifeTime && lt.lifetime <= lt.startTime)
                    {
                        triggerQueue.Enqueue(new LifetimeTrigger
                        {
                            entity = en,
                            cleanType= lt.cleanType
                        });
                        lt.cleanType = CleanType.None;
                        return;
                    }
                    
                    // Once expired, this branch runs on every update until the entity is destroyed
                    // or kept alive. Every path below either returns or destroys it.
                    if (lt.lifetime <= 0)
                    {
                        // BirthAtDead
                        if (lt.birthAtDead && enMap.ContainsKey((int)lt.birthPropID))
                        {
                            // Bomb items are not spawned by the command buffer. They are queued so
                            // HandleBombItemExplo can read damage data and set up the explosion on
                            // the main thread. Returning here leaves the bomb alive until that
                            // handler destroys it.
                            if (lt.commandType == AfterLifetimeCommandType.ItemBombExplo || lt.commandType == AfterLifetimeCommandType.ItemBarrelBombExplode)
                            {
                                itemBuffer.AddNoResize(new ItemInfo()
                                {
                                    entity = en,
                                    id = lt.birthPropID,
                                    breakId = lt.commandType == AfterLifetimeCommandType.ItemBarrelBombExplode ? EntityPropID.Item_BurningBarrel_Boss_01 : EntityPropID.Item_BombExplo
                                });
                                return;
                            }
                            else
                            {
                                // Safe to index: ContainsKey was checked just above.
                                var prefab = enMap[(int)lt.birthPropID];
                                var newEn = ecb.Instantiate(entityInQueryIndex,prefab);
                                //Transform
                                ecb.SetComponent(entityInQueryIndex,newEn,new Translation{Value = trans.Value});
                                ecb.SetComponent(entityInQueryIndex,newEn,new Rotation(){Value = rot.Value});
                                // A scale of 0 means no scale was set, so the prefab's own scale
                                // is kept. The LocalToWorld below uses 1 in that case.
                                if (lt.scale != 0)
                                {
                                    ecb.SetComponent(entityInQueryIndex, newEn, new NonUniformScale()
                                    {
                                        Value = lt.scale
                                    });
                                }
                                if(lt.changeColor)
                                {
                                    ecb.SetComponent(entityInQueryIndex,newEn,new AlbedoColorComponent
                                    {
                                        Value = lt.color
                                    });
                                }
                                //Fix deformed
                                ecb.SetComponent(entityInQueryIndex,newEn,new LocalToWorld()
                                {
                                    Value = float4x4.TRS(trans.Value, rot.Value, lt.scale != 0 ? lt.scale : 1f)
                                });
                            }
                        }
                        
                        //Change Clean
                        if (lt.useDifferentClean)
                        {
                            lt.keepAlive = true;
                            enBuffer.AddNoResize(en);
                            return;
                        }
                        
                        // A pending clean type delays destruction. CleanParticleSystem restarts a
                        // one-second timer so particles can die out before the next expiry
                        // destroys the entity. Any other type is only cleared, so the entity is
                        // destroyed on the following update.
                        if (lt.cleanType != CleanType.None)
                        {
                            if (lt.cleanType == CleanType.CleanParticleSystem)
                            {
                                triggerQueue.Enqueue(new LifetimeTrigger
                                {
                                    entity = en,
                                    cleanType= lt.cleanType
                                });
                                lt.totalLifetime = 1f;
                                lt.lifetime = 1f;
                            }

                            lt.cleanType = CleanType.None;
                            return;
                        }
                        ecb.DestroyEntity(entityInQueryIndex, en);
                    }
                }).ScheduleParallel();

            // HandleJobComplete must not run before the job has filled the buffers, so the job's
            // handle is passed in with it.
            _taskMasterSystem.AddJobHandleForProducer(Dependency, HandleJobComplete);
            // Stops the end-of-simulation buffer from playing back while the job is still
            // recording into it.
            _endSimCmdBufferSystem.AddJobHandleForProducer(Dependency);
        }

        /// <summary>
        /// Handles break props, then bomb explosions, then pulsating bombs, then queued clean
        /// triggers. Each handler clears its own list so the next update starts empty.
        /// </summary>
        private void HandleJobComplete()
        {
            HandleBreakProp();
            HandleBombItemExplo();
            HandleItemBombPulsating();

            while (_triggerQueue.TryDequeue(out var t))
            {
                if(t.cleanType == CleanType.CleanParticleSystem) CleanParticleSystem(t.entity);
                if(t.cleanType == CleanType.FadeAlphaColorLifeTime) FadeAlphaOverLifetime(t.entity);
            }
        }

        /// <summary>
        /// Only entities whose BreakablePropComponent has isBreakProp set go to the manager. Other
        /// queued entities keep keepAlive set and stay in the world without a timer.
        /// </summary>
        private void HandleBreakProp()
        {
            var em = EntityManager;
            if (entityBuffer.Length > 0)
            {
                foreach (var en in entityBuffer)
                {
                    if (em.HasComponent<BreakablePropComponent>(en))
                    {
                        var breakProp = em.GetComponentData<BreakablePropComponent>(en);
                        if (breakProp.isBreakProp)
                        {
                            _breakablePropManager.ClearBreakProp(en);
                        }
                    }
                }

                entityBuffer.Clear();
            }
        }

        /// <summary>
        /// At end of level, queued bombs are destroyed without spawning an explosion. Otherwise
        /// each bomb that still exists is replaced by its birth prop, placed at the bomb's position
        /// and rotation at scale 1, and set up as an explosion.
        /// </summary>
        private void HandleBombItemExplo()
        {
            bool isEndOfLevel = _gameStateProvider.IsEndOfLevelState;
            var em = EntityManager;
            if (isEndOfLevel)
            {
                if (itemEntityBuffer.Length > 0)
                {
                    foreach (var info in itemEntityBuffer)
                    {
                        if (em.Exists(info.entity))
                        {
                            em.DestroyEntity(info.entity);
                        }
                    }
                    itemEntityBuffer.Clear();
                }
                return;
            }
            
            if (itemEntityBuffer.Length > 0)
            {
                var itemPrefabMap = entityMap;
                foreach (var info in itemEntityBuffer)
                {
                    if (em.Exists(info.entity))
                    {
                        // The job queued only props found in entityMap, so this lookup has a key.
                        Entity itemPrefab = itemPrefabMap[(int)info.id];
                        float3 trans = em.GetComponentData<Translation>(info.entity).Value;
                        quaternion rot = em.GetComponentData<Rotation>(info.entity).Value;
                        Entity newEn = em.Instantiate(itemPrefab);
                        em.SetComponentData(newEn, new Translation(){Value = trans});
                        em.SetComponentData(newEn, new Rotation(){Value = rot});
                        em.SetComponentData(newEn, new LocalToWorld()
                        {
                            Value = float4x4.TRS(trans,rot,1)
                        });
                        
                        // Damage values stay null unless the bomb is the boss burning barrel and
                        // has a BombDamageComponent. Null is passed to the manager otherwise.
                        float? playerDam = null;
                        float? enemyDam = null;
                        if ((int)info.breakId == (int)EntityPropID.Item_BurningBarrel_Boss_01)
                        {
                            if (em.HasComponent<BombDamageComponent>(info.entity))
                            {
                                var damageComp = em.GetComponentData<BombDamageComponent>(info.entity);
                                playerDam = damageComp.damageToHero;
                                enemyDam = damageComp.damageToEnemy;
                            }
                        }
                        _breakablePropManager.SetupItemBombExplosion(newEn,info.breakId,enemyDam,playerDam);
                        _breakablePropManager.SpawnBombExplosionVFX(trans);
                        
                        // The bomb entity is destroyed right after its explosion is set up. It
                        // never reaches the destroy step in the lifetime job.
                        em.DestroyEntity(info.entity);
                    }
                }
                itemEntityBuffer.Clear();
            }
        }
        
        /// <summary>
        /// Passes each queued entity to the manager for the pulsating effect, then clears the list.
        /// </summary>
        private void HandleItemBombPulsating()
        {
            if (itemBombPulsatingBuffer.Length > 0)
            {
                foreach (var entity in itemBombPulsatingBuffer)
                {
                    _breakablePropManager.SetupItemBombPulsating(entity);
                }
                itemBombPulsatingBuffer.Clear();
            }
        }

        /// <summary>
        /// Disables the attack and stops new emission on the entity and on its direct children
        /// only. Particles already alive play out while the job's one-second timer runs.
        /// </summary>
        private void CleanParticleSystem(Entity triggerEntity)
        {
            if (!EntityManager.Exists(triggerEntity)) return;
            
            if (EntityManager.HasComponent<AttackComponent>(triggerEntity))
            {
                AttackComponent atk = EntityManager.GetComponentData<AttackComponent>(triggerEntity);
                atk.discard = true;
                atk.discardBreakable = true;
                EntityManager.SetComponentData(triggerEntity, atk);
            }

            if (EntityManager.HasComponent<ParticleSystem>(triggerEntity))
            {
                var ps = EntityManager.GetComponentObject<ParticleSystem>(triggerEntity);
                var main = ps.main;
                // Simulation speed is set to 1 so the particles left over fade at normal pace.
                main.simulationSpeed = 1;
                var emission = ps.emission;
                emission.enabled = false;
            }
            
            if (EntityManager.HasComponent<Child>(triggerEntity))
            {
                var children = EntityManager.GetBuffer<Child>(triggerEntity);
                for (int i = 0; i < children.Length; i++)
                {
                    var child = children[i].Value;
                    if (!EntityManager.Exists(child)) continue;
                    if (EntityManager.HasComponent<ParticleSystem>(child))
                    {
                        var ps = EntityManager.GetComponentObject<ParticleSystem>(child);
                        var main = ps.main;
                        main.simulationSpeed = 1;
                        var emission = ps.emission;
                        emission.enabled = false;
                    }
                }
            }
        }
        
        /// <summary>
        /// Used as a timer: the first tween drives an empty setter from 1 to 0. With startTime 2,
        /// it ends after 1.5 seconds and then disables the entity's attack on a later update. Child
        /// and root particle systems are faded over about startTime. The root's fade destroys the
        /// entity when it completes.
        /// </summary>
        private void FadeAlphaOverLifetime(Entity triggerEntity)
        {
            if (!EntityManager.Exists(triggerEntity)) return;
            if (!EntityManager.HasComponent<LifeTimeComponent>(triggerEntity)) return;
            
            var lt = EntityManager.GetComponentData<LifeTimeComponent>(triggerEntity);

            // SetAutoKill(false) keeps the tween alive after it completes. Registering it with the
            // cleaner lets the end-of-level clean-up reach it.
            var dot =  DOTween.To(() => 1, t =>
                    {
                        return;
                    }, 0, math.max(0,lt.startTime - 0.5f))
                .SetAutoKill(false)
                .OnComplete(() =>
                {
                    // Component changes are sent to a TaskMasterSystem update callback, not made
                    // inside the tween callback.
                    _taskMasterSystem.AddUpdateCallback(() =>
                        {
                            if (EntityManager.HasComponent<AttackComponent>(triggerEntity))
                            {
                                if (EntityManager.Exists(triggerEntity))
                                {
                                    AttackComponent atk = EntityManager.GetComponentData<AttackComponent>(triggerEntity);
                                    atk.discard = true;
                                    atk.discardBreakable = true;
                                    EntityManager.SetComponentData(triggerEntity, atk);
                                }
                            }
                        });
                });
            _doTweenEcsCleaner.AddHandleCleanTween(dot);
            
            if (EntityManager.HasComponent<Child>(triggerEntity))
            {
                var children = EntityManager.GetBuffer<Child>(triggerEntity);
                // Indexed by child position, so the second pass can pair each child with its own
                // gradient. Children without a trail clean component keep the default gradient.
                var listEmit = new ParticleSystem.MinMaxGradient[children.Length]; 
            
                // The first pass collects the colour-over-lifetime gradients of children that carry a
                // trail clean component, stored by child index for the second pass.
                for (int i = 0; i < children.Length; i++)
                {
                    var child = children[i].Value;
                    if (!EntityManager.Exists(child)) continue;
                    if (EntityManager.HasComponent<ParticleTrailCleanComponent>(child))
                    {
                        var ps = EntityManager.GetComponentObject<ParticleSystem>(child);
                        listEmit[i] = ps.colorOverLifetime.color;
                    }
                }
            
                for (int i = 0; i < children.Length; i++)
                {
                    var child = children[i].Value;
                    if (!EntityManager.Exists(child)) continue;
                    if (EntityManager.HasComponent<ParticleSystem>(child))
                    {
                        var ps = EntityManager.GetComponentObject<ParticleSystem>(child);
                        FadeParticle(child,ps,lt.startTime, true, listEmit[i]);
                    }
                }
            }

            if (EntityManager.HasComponent<ParticleSystem>(triggerEntity))
            {
                var ps = EntityManager.GetComponentObject<ParticleSystem>(triggerEntity);
                // The root fades 0.05 seconds longer than its children. Its completion action
                // destroys the entity, but FadeParticle calls that action only in
                // ColorOverLifeTime mode.
                FadeParticle(triggerEntity,ps, lt.startTime + 0.05f, false,default, () =>
                {
                    _taskMasterSystem.AddUpdateCallback(() => {
                        if (EntityManager.Exists(triggerEntity))
                        {
                            EntityManager.DestroyEntity(triggerEntity);
                        }
                    });
                });
            }
            // Setting startTime to float.MaxValue makes the job's near-expiry test false from now
            // on. The fade test cannot fire again because cleanType is already None.
            lt.startTime = float.MaxValue;
            EntityManager.SetComponentData(triggerEntity, lt);
        }
        
        /// <summary>
        /// Either stops a particle system or fades its colour. In Emission mode, and for entities
        /// without a trail clean component, emission and the renderer are switched off only when
        /// the emission's rate over distance constant is zero or below. In ColorOverLifeTime mode,
        /// a value t runs from 1 to 0 over the duration. Children blend their saved gradient with
        /// t, and the root has its alpha set to t.
        /// </summary>
        private void FadeParticle(Entity entity, ParticleSystem particleSystem, float duration, bool isChild,ParticleSystem.MinMaxGradient gradient, Action completeAction = null)
        {
            if (EntityManager.Exists(entity) && EntityManager.HasComponent<ParticleTrailCleanComponent>(entity))
            {
                var cleanMode = EntityManager.GetComponentData<ParticleTrailCleanComponent>(entity).cleanMode;
                if (cleanMode == PartilceKeepTrailCleanMode.Emission)
                {
                    var emission = particleSystem.emission;
                    // A positive rate over distance keeps the system emitting so its trail goes
                    // on.
                    if (emission.rateOverDistance.constant <= 0)
                    {
                        emission.enabled = false;
                        var pr = particleSystem.GetComponent<ParticleSystemRenderer>();
                        if (pr)
                        {
                            pr.enabled = false;
                        }
                    }
                }
                else if (cleanMode == PartilceKeepTrailCleanMode.ColorOverLifeTime)
                {
                    var tweenHandle = DOTween.To(() => 1f, t =>
                        {
                            if (isChild)
                            {
                                particleSystem.InterpolateColorOverLifetime(gradient,t);
                            }
                            else
                            {
                                particleSystem.SetAlphaColorOverLifetime(t);
                            }
                        }, 0, duration)
                        .SetAutoKill(false)
                        .OnComplete(() =>
                        {
                            // Runs only when this colour tween finishes. The root passes an action
                            // that destroys its entity.
                            completeAction?.Invoke();
                        });
                    _doTweenEcsCleaner.AddHandleCleanTween(tweenHandle);
                }
            }
            else
            {
                var emission = particleSystem.emission;
                if (emission.rateOverDistance.constant <= 0)
                {
                    emission.enabled = false;
                    var pr = particleSystem.GetComponent<ParticleSystemRenderer>();
                    if (pr)
                    {
                        pr.enabled = false;
                    }
                }
            }
        }
    }
}
