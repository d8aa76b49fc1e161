/*
 * Plays and stops projectile sound effects. A parallel job runs over entities with
 * ProjectileSFXComponent and LifeTimeComponent and decides, per entity, whether to start a
 * controllable sound, play a one-shot sound or stop a running instance. It writes each decision as
 * an AbilityCommand into a persistent NativeQueue. HandleJobComplete, handed to TaskMasterSystem
 * with the job's handle, drains the queue into ISoundPlayer and stores the returned instance id on
 * the entity. Nothing is scheduled until Resolve has fetched the services.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;
using VContainer;

namespace NORDEVEX
{
    [UpdateBefore(typeof(EnemyProjectileComponent))]
    public class ProjectileSfxSystem : SystemBase, IDynamicResolveSystem
    {
        private TaskMasterSystem _taskMasterSystem;
        /// <summary>
        /// Owned here: allocated in OnCreate and disposed in OnDestroy. The job writes to it
        /// through a parallel writer, and only HandleJobComplete reads it.
        /// </summary>
        private NativeQueue<AbilityCommand> _commandQueue;

        private ISoundPlayer _soundPlayer;
        private IGameStateProvider _gameStateProvider;
        private IHeroSystemStat _statProvider;
        
        /// <summary>
        /// Gates OnUpdate. While it is false no job is scheduled, so the service fields below may
        /// still be unset.
        /// </summary>
        private bool _resolved = false;
        
        public void UnResolve()
        {
            _resolved = false;
        }

        public void Resolve()
        {
            _gameStateProvider = CoreLifetimeScope.SharedContainer.Resolve<IGameStateProvider>();
            _soundPlayer = CoreLifetimeScope.SharedContainer.Resolve<ISoundPlayer>();
            _statProvider = CoreLifetimeScope.SharedContainer.Resolve<IHeroSystemStat>();
            
            _resolved = true;
        }
        
        protected override void OnCreate()
        {
            _taskMasterSystem = World.GetOrCreateSystem<TaskMasterSystem>();
            _commandQueue = new NativeQueue<AbilityCommand>(Allocator.Persistent);
        }

        protected override void OnDestroy()
        {
            _commandQueue.Dispose();
        }

        protected override void OnUpdate()
        {
            if (!_resolved)
                return;

            // Read once on the main thread and captured into the job, because job code cannot read
            // UnityEngine.Time.
            var deltaTime = UnityEngine.Time.smoothDeltaTime;

            var isHeroDead = _statProvider.IsHeroDead;
            var isEndState = _gameStateProvider.IsEndOfLevelState;
            // A zero time scale counts as paused even when the game state reports no pause.
            var isPausedState = _gameStateProvider.IsPausedGame || UnityEngine.Time.timeScale == 0f;
            // Read-only lookups let the parallel job test whether this entity also carries these
            // components.
            var enemyProjectileGroup = GetComponentDataFromEntity<EnemyProjectileComponent>(true); 
            var entityAnchorGroup = GetComponentDataFromEntity<EntityAnchorComponent>(true); 
            var commandQueue = _commandQueue.AsParallelWriter();

            Entities
                .WithAll<ProjectileSFXComponent, LifeTimeComponent>()
                .WithReadOnly(enemyProjectileGroup)
                .WithReadOnly(entityAnchorGroup)
                .ForEach((Entity en, int entityInQueryIndex, ref ProjectileSFXComponent sfx, ref LifeTimeComponent lt) =>
            {
                // Handles entities whose sound has already started or that have no sound. Only a
                // live controllable instance (id not -1) is watched so it can be stopped.
                if (sfx.isPlayed || sfx.soundID == GameSoundID.None)
                {
                    if (sfx.isControllable && sfx.instanceSoundID != -1)
                    {
                        if (enemyProjectileGroup.TryGetComponent(en, out var ep) && ep.destroy)
                        {
                            sfx.isStop = true;
                        }

                        if (entityAnchorGroup.TryGetComponent(en, out var anch) && anch.completed)
                        {
                            sfx.isStop = true;
                        }

                        // A stop is also triggered by lifetime: with parameter.y = 0.5, a lifetime
                        // of 0.4 stops the sound.
                        if (isHeroDead || isEndState || lt.lifetime <= sfx.parameter.y ||
                            isPausedState || sfx.isStop)
                        {
                            // Pausing clears isPlayed, so once unpaused the start path runs again
                            // and restarts the sound. Any other stop leaves it marked played for
                            // good.
                            sfx.isPlayed = !isPausedState;
                            commandQueue.Enqueue(new AbilityCommand()
                            {
                                commandType = AbilityCommand.AbilityCommandID.StopSFXSound,
                                soundfxID = sfx.instanceSoundID
                            });
                            // Setting the id to -1 means the stop is sent once, because the check
                            // above skips -1.
                            sfx.instanceSoundID = -1;
                        }
                    }
                    
                    return;
                }
                
                // While paused, neither the delay countdown nor a start happens.
                if (isPausedState)
                    return;

                // The sound starts on the first update after delayTime reaches zero or below.
                // Leftover frame time is not carried over.
                if (sfx.delayTime > 0f)
                {
                    sfx.delayTime -= deltaTime;
                    return;
                }
                
                // Set before the command runs, so the start is queued only once even though the
                // instance id arrives later.
                sfx.isPlayed = true;

                if (sfx.isControllable)
                {
                    // Carries the entity so HandleJobComplete can store the instance id on it.
                    // parameter.x and parameter.y travel in value.x and value.y.
                    commandQueue.Enqueue(new AbilityCommand()
                    {
                        entity = en,
                        commandType = AbilityCommand.AbilityCommandID.StartSFXSound,
                        soundfxID = (int)sfx.soundID,
                        isLoop = sfx.isLoop,
                        value = new float4(sfx.parameter.x, sfx.parameter.y, float2.zero)
                    });
                }
                else
                {
                    // One-shot sounds get no instance id, so this system never stops them.
                    commandQueue.Enqueue(new AbilityCommand()
                    {
                        commandType = AbilityCommand.AbilityCommandID.PlayOneShotSFX,
                        soundfxID = (int)sfx.soundID,
                    });
                }
            }).ScheduleParallel();
            
            // The queue may only be drained after the job filling it has finished, so the drain is
            // registered together with Dependency.
            _taskMasterSystem.AddJobHandleForProducer(Dependency, HandleJobComplete);
        }

        private void HandleJobComplete()
        {
            while (_commandQueue.TryDequeue(out var command))
            {
                if (command.commandType == AbilityCommand.AbilityCommandID.PlayOneShotSFX)
                { 
                    _soundPlayer.PlaySFXSound((GameSoundID)command.soundfxID);
                }
                else if (command.commandType == AbilityCommand.AbilityCommandID.StopSFXSound)
                {
                    _soundPlayer.StopSound(command.soundfxID);
                }
                else if (command.commandType == AbilityCommand.AbilityCommandID.StartSFXSound)
                {
                    // The entity may have been destroyed, or may have lost its component, since
                    // the job ran. In that case the start is dropped and no sound plays.
                    if (EntityManager.Exists(command.entity))
                    {
                        if (EntityManager.HasComponent<ProjectileSFXComponent>(command.entity))
                        {
                            var sfx = EntityManager.GetComponentData<ProjectileSFXComponent>(command.entity);
                            // Re-reads the component before writing, so only instanceSoundID
                            // changes. Later updates use this id to stop the instance.
                            sfx.instanceSoundID = _soundPlayer.PlayControllableSFXSound((GameSoundID)command.soundfxID, 
                                command.isLoop,
                                command.value.x,
                                command.value.y);

                            EntityManager.SetComponentData(command.entity, sfx);
                        }
                    }
                }
            }
        }
    }
}
