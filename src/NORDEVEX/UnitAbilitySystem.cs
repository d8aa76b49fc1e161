/*
 * Runs enemy abilities in a parallel job each frame and keeps the parts that must stay on the main
 * thread. OnUpdate samples hero position, facing, level bounds and hero death once, advances a
 * frame seed, and schedules the job over the query built in OnCreate. The job writes unit
 * components directly, defers entity creation to the end-of-simulation command buffer, and queues
 * cross-system requests that HandleJobComplete drains afterwards. The static handlers hold
 * per-ability logic and take everything as parameters, so the job can call them without touching
 * the system.
 */
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using VContainer;

namespace NORDEVEX
{
    /// <summary>
    /// Schedules ProcessEnemyAbilityJob over every unit with an ability each frame and holds the
    /// static handlers the job calls. Spawn and projectile data are looked up by spawn id in the
    /// hash maps; cross-system requests the job queues are handed out after the job completes.
    /// Does nothing until Resolve has run.
    /// </summary>
    [UpdateAfter(typeof(SeekTargetSystem))]
    public partial class UnitAbilitySystem : SystemBase, IDynamicResolveSystem
    {
        EndSimulationEntityCommandBufferSystem _endSimCmdBufferSystem;
        TaskMasterSystem _taskMasterSystem;
        EntityQuery _query;
        /// <summary>
        /// Written by the job through a parallel writer and read only in HandleJobComplete on the
        /// main thread.
        /// </summary>
        NativeQueue<AbilityCommand> _commandQueue;

        /// <summary>
        /// Keyed by spawn id; the job reads them as given and this system never fills them, so
        /// entries come from outside.
        /// </summary>
        public NativeParallelHashMap<int, SpawnAbilityItemInfo> itemHashMap;
        public NativeParallelHashMap<int, EnemyProjectileComponent> projectileHashMap;
        public NativeParallelHashMap<int, EnemyAbilityInfo> enemyAbilityInfoHashMap;
        public NativeParallelHashMap<int, BlobAssetReference<ComboAttackInfo>> comboAttackInfoHashMap;
        public NativeParallelHashMap<int, AbilityCollectionInfo> abilityCollectionHashMap;
        public NativeParallelHashMap<int, BlobAssetReference<AbilityDynamicCollectionInfo>> abilityArrayHashMap;

        IHeroPositionProvider _positionProvider;
        IHeroSystemStat _statProvider;
        ILevelLayoutProvider _levelLayoutProvider;
        ISpawnerManager _spawnerManager;
        bool _resolved;
        /// <summary>
        /// Starts at 1 and changes every OnUpdate, so each frame's job gets a different seed.
        /// </summary>
        int _frameSeed = 1;

        /// <summary>
        /// Cooldowns are scaled by a random factor in [1 - jitter, 1 + jitter] so units of one kind
        /// do not fire in step.
        /// </summary>
        const float CooldownJitter = 0.1f;

        public void UnResolve()
        {
            // After this OnUpdate returns at once and schedules nothing until Resolve runs again.
            _resolved = false;
        }

        public void Resolve()
        {
            _positionProvider = CoreLifetimeScope.SharedContainer.Resolve<IHeroPositionProvider>();
            _statProvider = CoreLifetimeScope.SharedContainer.Resolve<IHeroSystemStat>();
            _levelLayoutProvider = CoreLifetimeScope.SharedContainer.Resolve<ILevelLayoutProvider>();
            _spawnerManager = CoreLifetimeScope.SharedContainer.Resolve<ISpawnerManager>();
            // The flag is set last, after all four providers are in place, because OnUpdate reads
            // all of them.
            _resolved = true;
        }

        protected override void OnCreate()
        {
            _endSimCmdBufferSystem = World.GetOrCreateSystem<EndSimulationEntityCommandBufferSystem>();
            _taskMasterSystem = World.GetOrCreateSystem<TaskMasterSystem>();
            // Persistent allocations outlive single frames and are disposed only in OnDestroy.
            _commandQueue = new NativeQueue<AbilityCommand>(Allocator.Persistent);
            itemHashMap = new NativeParallelHashMap<int, SpawnAbilityItemInfo>(16, Allocator.Persistent);
            projectileHashMap = new NativeParallelHashMap<int, EnemyProjectileComponent>(16, Allocator.Persistent);
            enemyAbilityInfoHashMap = new NativeParallelHashMap<int, EnemyAbilityInfo>(16, Allocator.Persistent);
            comboAttackInfoHashMap = new NativeParallelHashMap<int, BlobAssetReference<ComboAttackInfo>>(16, Allocator.Persistent);
            abilityCollectionHashMap = new NativeParallelHashMap<int, AbilityCollectionInfo>(16, Allocator.Persistent);
            abilityArrayHashMap = new NativeParallelHashMap<int, BlobAssetReference<AbilityDynamicCollectionInfo>>(16, Allocator.Persistent);
            // ChargeComponent and EliteMovementComponent are not required here, so matched chunks
            // may lack them even though their type handles are passed to the job.
            _query = GetEntityQuery(
                typeof(AnimatorComponent), typeof(AbilityComponent), typeof(FrameControlComponent),
                typeof(DisplayFrame), typeof(UnitMoveComponent), typeof(UnitStatComponent),
                typeof(Translation), typeof(Rotation), typeof(AnimationDataComponent), typeof(SeekTarget));
        }

        protected override void OnDestroy()
        {
            _commandQueue.Dispose();
            itemHashMap.Dispose();
            projectileHashMap.Dispose();
            enemyAbilityInfoHashMap.Dispose();
            comboAttackInfoHashMap.Dispose();
            abilityCollectionHashMap.Dispose();
            abilityArrayHashMap.Dispose();
        }

        protected override void OnUpdate()
        {
            // Without Resolve the providers are null and reading them below would fail, so nothing
            // is scheduled.
            if (!_resolved) return;
            // The command buffer is created every frame; AddJobHandleForProducer below makes its
            // playback wait for this job.
            var ecb = _endSimCmdBufferSystem.CreateCommandBuffer().AsParallelWriter();
            // In C#'s default unchecked arithmetic the product wraps instead of throwing. Example:
            // 1 becomes 1 × 1103515245 + 12345 = 1103527590. The mask below clears the sign bit,
            // so jobSeed is never negative.
            _frameSeed = _frameSeed * 1103515245 + 12345;
            var job = new ProcessEnemyAbilityJob
            {
                entityTypeHandle = GetEntityTypeHandle(),
                animatorTypeHandle = GetComponentTypeHandle<AnimatorComponent>(),
                abilityTypeHandle = GetComponentTypeHandle<AbilityComponent>(),
                frameControlTypeHandle = GetComponentTypeHandle<FrameControlComponent>(),
                displayFrameTypeHandle = GetComponentTypeHandle<DisplayFrame>(),
                unitMoveTypeHandle = GetComponentTypeHandle<UnitMoveComponent>(),
                unitStatTypeHandle = GetComponentTypeHandle<UnitStatComponent>(),
                translationTypeHandle = GetComponentTypeHandle<Translation>(),
                rotationTypeHandle = GetComponentTypeHandle<Rotation>(),
                chargeTypeHandle = GetComponentTypeHandle<ChargeComponent>(),
                animationDataTypeHandle = GetComponentTypeHandle<AnimationDataComponent>(),
                seekTargetTypeHandle = GetComponentTypeHandle<SeekTarget>(),
                eliteMoveTypeHandle = GetComponentTypeHandle<EliteMovementComponent>(),
                ecb = ecb,
                commandQueue = _commandQueue.AsParallelWriter(),
                itemHashMap = itemHashMap,
                projectileHashMap = projectileHashMap,
                enemyAbilityInfoHashMap = enemyAbilityInfoHashMap,
                comboAttackInfoHashMap = comboAttackInfoHashMap,
                abilityCollectionHashMap = abilityCollectionHashMap,
                abilityArrayHashMap = abilityArrayHashMap,
                heroPos = _positionProvider.TargetPosition3,
                heroForward = _positionProvider.GetTargetForward(),
                levelLayoutRect = _levelLayoutProvider.GetLevelLayoutRect(),
                isHeroDead = _statProvider.IsHeroDead,
                deltaTime = UnityEngine.Time.deltaTime,
                cooldownJitter = CooldownJitter,
                jobSeed = _frameSeed & 0x7fffffff,
            };
            // Chaining on Dependency orders the job after earlier writers of these components, and
            // the result becomes the new dependency for later systems.
            Dependency = job.ScheduleParallel(_query, Dependency);
            _endSimCmdBufferSystem.AddJobHandleForProducer(Dependency);
            // HandleJobComplete is handed over with this handle, so the queue is drained only
            // after the job that fills it.
            _taskMasterSystem.AddJobHandleForProducer(Dependency, HandleJobComplete);
        }

        /// <summary>
        /// Main-thread side of the queued commands: summons go to the spawner, speed and hit
        /// distance changes are written to the unit.
        /// </summary>
        void HandleJobComplete()
        {
            var entityManager = EntityManager;
            // The queue is emptied completely each time, so commands never carry over into the
            // next frame.
            while (_commandQueue.TryDequeue(out var command))
            {
                switch (command.commandType)
                {
                    case AbilityCommand.AbilityCommandID.SummonUnit:
                    case AbilityCommand.AbilityCommandID.SpawnUnit:
                        _spawnerManager.ExecuteSummonCommand(command);
                        break;
                    case AbilityCommand.AbilityCommandID.SetSpeed:
                    case AbilityCommand.AbilityCommandID.ResetSpeed:
                        // Entities that no longer have the component are skipped instead of
                        // throwing.
                        if (!entityManager.HasComponent<SeekTarget>(command.entity)) break;
                        var seek = entityManager.GetComponentData<SeekTarget>(command.entity);
                        // SetSpeed takes value.x; ResetSpeed restores defaultSpeed.
                        seek.speed = command.commandType == AbilityCommand.AbilityCommandID.SetSpeed ? command.value.x : seek.defaultSpeed;
                        entityManager.SetComponentData(command.entity, seek);
                        break;
                    case AbilityCommand.AbilityCommandID.SetHitDistance:
                    case AbilityCommand.AbilityCommandID.ResetHitDistance:
                        if (!entityManager.HasComponent<UnitMoveComponent>(command.entity)) break;
                        var move = entityManager.GetComponentData<UnitMoveComponent>(command.entity);
                        // SetHitDistance takes value.x; the reset copies avoidanceDistance back
                        // into hitDistance.
                        move.hitDistance = command.commandType == AbilityCommand.AbilityCommandID.SetHitDistance ? command.value.x : move.avoidanceDistance;
                        entityManager.SetComponentData(command.entity, move);
                        break;
                }
            }
        }

        #region Static handlers used by ProcessEnemyAbilityJob

        /// <summary>
        /// Units with an ability collection roll a new ability from it once the current one has
        /// fired and is idle: each dynamic entry activates with its activeChance percent, in
        /// order; when none does, the collection's base ability comes back.
        /// </summary>
        public static void SwitchAbilityComponent(Entity entity, int seed, ref AbilityComponent ability,
            ref UnitStatComponent unitStat, ref AnimatorComponent animator, ref UnitMoveComponent unitMove,
            ref SeekTarget seekTarget,
            in NativeParallelHashMap<int, AbilityCollectionInfo> abilityCollectionHashMap,
            in NativeParallelHashMap<int, BlobAssetReference<AbilityDynamicCollectionInfo>> abilityArrayHashMap,
            float3 position, quaternion rotation)
        {
            // Switching waits until the current ability has fired at least once and is neither
            // activating nor operating.
            if (!unitStat.isAbilitySwitch || ability.isOperating || ability.isActivating || ability.activationCount == 0) return;
            var key = (int)unitStat.abilityCollectionID;
            if (!abilityCollectionHashMap.ContainsKey(key)) return;
            var collection = abilityCollectionHashMap[key];
            var next = collection.unitAbilityInfo;
            if (collection.hasDynamicCollection && abilityArrayHashMap.ContainsKey(key))
            {
                // The random source mixes entity, frame seed and position, so units of one kind
                // roll differently in the same frame.
                var random = VectorKit.GetRandom(entity, seed, position);
                ref var dynamic = ref abilityArrayHashMap[key].Value;
                for (var i = 0; i < dynamic.count; i++)
                {
                    // Each entry rolls on its own and the first success wins. Example: chances 30
                    // then 50 give 30% for the first, 0.7 × 0.5 = 35% for the second, and 35% for
                    // the base ability.
                    if (random.NextFloat(0f, 100f) < dynamic.dynamicAbilityInfo[i].activeChance)
                    {
                        next = dynamic.dynamicAbilityInfo[i].ability;
                        break;
                    }
                }
            }
            // The new ability starts on the cooldown left by the one it replaces.
            next.timer = ability.timer;
            // The whole component is replaced, so fields like activationCount come from the new
            // ability, while timer was carried over just above.
            ability = next;
            // Both flags are released because the new ability may not stop or lock facing as the
            // old one did.
            unitMove.isStationary = false;
            unitMove.lockRotation = false;
        }

        /// <summary>
        /// Operating phase: timer counts the ability's duration down; at 0 the ability ends, the
        /// unit is released and the cooldown restarts.
        /// </summary>
        public static void ActionAbilityHandler(int sortKey, Entity entity, EntityCommandBuffer.ParallelWriter ecb,
            ref AbilityComponent ability, ref UnitMoveComponent unitMove, ref UnitStatComponent unitStat,
            ref FrameControlComponent frameControl, ref NativeQueue<AbilityCommand>.ParallelWriter commandQueue,
            float deltaTime, ref DisplayFrame displayFrame, ref AnimationDataComponent animationData,
            ref AnimatorComponent animator, float3 heroPos, float3 heroForward, float4 levelLayoutRect,
            float3 position, quaternion rotation,
            NativeParallelHashMap<int, BlobAssetReference<ComboAttackInfo>> comboAttackInfoHashMap,
            in NativeParallelHashMap<int, SpawnAbilityItemInfo> itemHashMap,
            in NativeParallelHashMap<int, EnemyProjectileComponent> projectileHashMap)
        {
            ability.timer -= deltaTime;
            // Example: timer 0.5 with deltaTime 0.2 reads 0.3, then 0.1, then -0.1, so the ability
            // ends on the third frame. The overshoot is dropped when the cooldown is set.
            if (ability.timer > 0f) return;

            ability.isOperating = false;
            ability.timer = ability.cooldownTime;
            unitMove.isStationary = false;
            unitMove.lockRotation = false;
            // Charges run by UnitChargeSystem have chargeSystem set and keep charging; only
            // charges without it are stopped here.
            if (unitMove.charging && !unitMove.chargeSystem) unitMove.charging = false;

            // Phase actions queue their own end command, and the two speed actions queue a speed
            // reset for HandleJobComplete.
            switch (ability.actionID)
            {
                case AbilityActionID.Phase:
                case AbilityActionID.PhaseIfOutOfSight:
                    commandQueue.Enqueue(new AbilityCommand
                    {
                        commandType = AbilityCommand.AbilityCommandID.PhaseGhostDeactivation,
                        entity = entity
                    });
                    break;
                case AbilityActionID.HoundCharge:
                case AbilityActionID.SpeedUp:
                    commandQueue.Enqueue(new AbilityCommand
                    {
                        commandType = AbilityCommand.AbilityCommandID.ResetSpeed,
                        entity = entity
                    });
                    break;
            }
        }

        /// <summary>
        /// Hero within radius and within angle degrees on either side of the unit's forward.
        /// </summary>
        public static bool CheckInRangeCanPerformAttack(float3 heroPos, float3 position, quaternion rotation,
            float angle, float radius)
        {
            // Distance uses only x and z, so height differences are ignored; a hero exactly at
            // radius counts as in range.
            return math.distance(heroPos.xz, position.xz) <= radius && IsHeroForward(heroPos, position, rotation, angle);
        }

        /// <summary>
        /// A spring needs the hero ahead (within 45 degrees) and no farther than its jump distance.
        /// </summary>
        public static bool CheckCanAttackSpring(float3 heroPos, float3 position, quaternion rotation, float maxDistance)
        {
            return math.distance(heroPos.xz, position.xz) <= maxDistance && IsHeroForward(heroPos, position, rotation, 45f);
        }

        /// <summary>
        /// True when the hero lies within angle degrees on either side of the unit's forward.
        /// </summary>
        public static bool IsHeroForward(float3 heroPos, float3 position, quaternion rotation, float angle)
        {
            // The local forward (0, 0, 1) is turned by the unit's rotation, and angle is converted
            // from degrees to radians for the sight test.
            var forward = math.rotate(rotation, math.forward());
            return !VectorKit.IsOutOfSight(position, forward, heroPos, math.radians(angle));
        }

        /// <summary>
        /// Actions that only make sense facing the hero: the charges, jumps, springs and pulls.
        /// </summary>
        public static bool AbilityRequireHeroForward(AbilityActionID actionID)
        {
            // Every action not listed, such as Phase or SpeedUp, returns false.
            switch (actionID)
            {
                case AbilityActionID.HoundCharge:
                case AbilityActionID.Spring:
                case AbilityActionID.Pull:
                case AbilityActionID.JumpAttack:
                case AbilityActionID.SuicideCharge:
                case AbilityActionID.GroundSlamJump:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Units that stop to spawn keep their facing while they do.
        /// </summary>
        public static bool RequireLockRotation(ref AbilityComponent ability)
        {
            return ability.stopAndSpawn;
        }

        /// <summary>
        /// Places the spawn item's indicator where the hero stands now and remembers that spot as
        /// the ability's spawn position.
        /// </summary>
        public static void SpawnIndicators(int sortKey, Entity entity,
            in NativeParallelHashMap<int, SpawnAbilityItemInfo> itemHashMap, ref AbilityComponent ability,
            ref FrameControlComponent frameControl, EntityCommandBuffer.ParallelWriter ecb, float3 heroPos,
            float3 position, quaternion rotation,
            in NativeParallelHashMap<int, EnemyProjectileComponent> projectileHashMap)
        {
            // The spot is stored even without an indicator, so the later spawn still targets where
            // the hero stood when it was indicated.
            ability.indicatedSpawnPos = heroPos;
            if (!itemHashMap.TryGetValue((int)ability.spawnID, out var item) || item.indicatorEntity == Entity.Null) return;
            var indicator = ecb.Instantiate(sortKey, item.indicatorEntity);
            ecb.SetComponent(sortKey, indicator, new Translation { Value = heroPos });
            // LocalToWorld is set with Translation so the indicator is drawn at the spot, upright
            // with scale 1, before transform systems update it.
            ecb.SetComponent(sortKey, indicator, new LocalToWorld { Value = float4x4.TRS(heroPos, quaternion.identity, new float3(1f)) });
        }

        /// <summary>
        /// Spawns the trail item of a charge at the unit, facing the charge direction.
        /// </summary>
        public static void SpawnChargeTypeTrail(Entity entity, int sortKey,
            in NativeParallelHashMap<int, SpawnAbilityItemInfo> itemHashMap, ref AbilityComponent ability,
            EntityCommandBuffer.ParallelWriter ecb, float3 heroPos, float3 position, quaternion rotation,
            float3 chargeDirection, in NativeParallelHashMap<int, EnemyProjectileComponent> projectileHashMap,
            in NativeQueue<AbilityCommand>.ParallelWriter commandQueue, int spawnID)
        {
            if (!itemHashMap.TryGetValue(spawnID, out var item) || item.entity == Entity.Null) return;
            // A zero direction would give no usable look rotation, so the unit's own rotation is
            // used instead. Example: (0, 0, 0) falls back to the unit's facing.
            var facing = math.lengthsq(chargeDirection) > 0f
                ? quaternion.LookRotationSafe(chargeDirection, math.up())
                : rotation;
            var trail = ecb.Instantiate(sortKey, item.entity);
            ecb.SetComponent(sortKey, trail, new Translation { Value = position });
            ecb.SetComponent(sortKey, trail, new Rotation { Value = facing });
            ecb.SetComponent(sortKey, trail, new LocalToWorld { Value = new float4x4(facing, position) });
            // Projectile data for the same spawn id, when present, is copied onto the trail.
            if (projectileHashMap.TryGetValue(spawnID, out var projectile))
            {
                ecb.SetComponent(sortKey, trail, projectile);
            }
        }

        /// <summary>
        /// Jumps the frame animation to the start of the given track.
        /// </summary>
        public static void SyncDisplayFrame(ref FrameControlComponent frameControl, ref DisplayFrame displayFrame, int track)
        {
            frameControl.currentTrackId = track;
            frameControl.targetTrack = track;
            // The index is clamped to 0..2 for tracks. Example: -1 reads tracks[0], while the id
            // fields keep the value as passed.
            displayFrame.Value = frameControl.tracks[math.clamp(track, 0, 2)];
        }

        /// <summary>
        /// Starts a ground slam: the unit jumps onto the hero's position, kept inside the level;
        /// UnitChargeSystem flies it there.
        /// </summary>
        public static void GroundSlamAbilityActionHandler(int sortKey, Entity entity, ref AbilityComponent ability,
            ref UnitMoveComponent unitMove, ref ChargeComponent charge, ref FrameControlComponent frameControl,
            ref NativeQueue<AbilityCommand>.ParallelWriter commandQueue,
            in NativeParallelHashMap<int, SpawnAbilityItemInfo> itemHashMap,
            in NativeParallelHashMap<int, EnemyProjectileComponent> projectileHashMap,
            EntityCommandBuffer.ParallelWriter ecb, float4 levelLayoutRect, float3 heroPos, float3 heroForward,
            float3 position, quaternion rotation)
        {
            // The rect is read as origin xy plus size zw. Example: (-10, -10, 20, 20) gives min
            // (-10, -10) and max (10, 10).
            var bound = new LevelLayoutBound { min = levelLayoutRect.xy, max = levelLayoutRect.xy + levelLayoutRect.zw };
            // A hero inside the level is targeted as is; otherwise the result of Clamp is used.
            var target = bound.Contains(heroPos) ? heroPos : bound.Clamp(heroPos);
            StartCharge(UnitChargePattern.GroundSlampJump, ref ability, ref unitMove, ref charge, target, position);
            frameControl.seekFrame = true;
        }

        /// <summary>
        /// Starts a jump attack onto the hero's position; UnitChargeSystem flies the unit there.
        /// </summary>
        public static void JumpAttackAbilityActionHandler(int index, Entity entity, ref AbilityComponent ability,
            ref UnitMoveComponent unitMove, ref ChargeComponent charge,
            ref NativeQueue<AbilityCommand>.ParallelWriter commandQueue, float3 heroPos, float3 position,
            quaternion rotation)
        {
            // Unlike the ground slam, the target is the hero's position as given, with no level
            // bounds applied.
            StartCharge(UnitChargePattern.JumpAttack, ref ability, ref unitMove, ref charge, heroPos, position);
        }

        /// <summary>
        /// Starts a suicide charge straight at the hero; UnitChargeSystem runs it.
        /// </summary>
        public static void SuicideAttackAbilityActionHandler(int index, Entity entity, ref AbilityComponent ability,
            ref UnitMoveComponent unitMove, ref ChargeComponent charge,
            ref NativeQueue<AbilityCommand>.ParallelWriter commandQueue, float3 heroPos, float3 position,
            quaternion rotation)
        {
            StartCharge(UnitChargePattern.SuicideForwardCharge, ref ability, ref unitMove, ref charge, heroPos, position);
            // The same flat direction is stored on the unit. A hero straight above gives a zero
            // vector, since normalizesafe returns zero for a zero-length input.
            unitMove.chargeDirection = math.normalizesafe(new float3(heroPos.x - position.x, 0f, heroPos.z - position.z));
        }

        static void StartCharge(UnitChargePattern pattern, ref AbilityComponent ability, ref UnitMoveComponent unitMove,
            ref ChargeComponent charge, float3 target, float3 position)
        {
            charge.chargePattern = pattern;
            charge.chargeSourcePosition = position;
            charge.chargeTarget = target;
            // The direction ignores height. Example: from (0, 0, 0) to (3, 5, 4) the flat vector
            // (3, 0, 4) normalizes to (0.6, 0, 0.8).
            charge.chargeDirection = math.normalizesafe(new float3(target.x - position.x, 0f, target.z - position.z));
            // State and timer are reset so every charge starts from its first phase, even when one
            // was running before.
            charge.state = 0;
            charge.timer = 0f;
            unitMove.charging = true;
            // chargeSystem keeps ActionAbilityHandler from clearing charging when the ability
            // ends. isOperating below also stops SwitchAbilityComponent from swapping the ability
            // mid-charge.
            unitMove.chargeSystem = true;
            ability.isOperating = true;
        }

        #endregion
    }
}
