/*
 * Drives enemy abilities frame by frame inside a batched entity job. For each entity in a chunk
 * batch it may first swap in another ability from the unit's collection. It then takes one of
 * three paths: it hands an operating ability to the action handler, commits or defers an
 * activating one, or runs the idle gates that decide whether a new activation starts. Component
 * data is edited in place through refs into chunk memory. Spawned entities and their components go
 * through the parallel command buffer, keyed by the entity's query index, and work for other
 * systems goes through the command queue. The phases are linked across frames only by the
 * isOperating and isActivating flags, the timer and activationCount on AbilityComponent, together
 * with flags on the movement, animator and frame components.
 */
using Unity.Entities;
using Unity.Transforms;
using Unity.Collections;
using Unity.Mathematics;
using Unity.Collections.LowLevel.Unsafe;

namespace NORDEVEX
{
    /// <summary>
    /// Per-frame ability state machine for enemies, run one chunk batch at a time. Each entity is
    /// in one of three phases: operating (isOperating, handed to ActionAbilityHandler), activating
    /// (isActivating, this frame decides whether the activation counts and spawns or performs it),
    /// or idle (checks whether a new activation should start). Structural changes go through ecb,
    /// and cross-system requests go through commandQueue.
    /// </summary>
    public struct ProcessEnemyAbilityJob : IJobEntityBatchWithIndex
    {
        /// <summary>
        /// Read-only because entities are only looked up, never changed. The entity taken from this
        /// array is the target of ecb commands and the subject of queued commands, and it also
        /// feeds several of the random helpers.
        /// </summary>
        [ReadOnly] public EntityTypeHandle entityTypeHandle;
        /// <summary>
        /// The component handles below are opened as chunk arrays at the start of Execute and then
        /// edited through raw element refs. They are declared without ReadOnly even where a given
        /// branch only reads them.
        /// </summary>
        public ComponentTypeHandle<AnimatorComponent> animatorTypeHandle;
        public ComponentTypeHandle<AbilityComponent> abilityTypeHandle;
        public ComponentTypeHandle<FrameControlComponent> frameControlTypeHandle;
        public ComponentTypeHandle<DisplayFrame> displayFrameTypeHandle;
        public ComponentTypeHandle<UnitMoveComponent> unitMoveTypeHandle;
        public ComponentTypeHandle<UnitStatComponent> unitStatTypeHandle;
        public ComponentTypeHandle<Translation> translationTypeHandle;
        public ComponentTypeHandle<Rotation> rotationTypeHandle;
        /// <summary>
        /// ChargeComponent is not present on every archetype. Execute tests it with Has before each
        /// use and re-opens its array in every branch that needs it.
        /// </summary>
        public ComponentTypeHandle<ChargeComponent> chargeTypeHandle;
        public ComponentTypeHandle<AnimationDataComponent> animationDataTypeHandle;
        /// <summary>
        /// SeekTarget carries speed and keep-distance settings. The job compares speed with
        /// defaultSpeed for acceleration and combo commands. It zeroes or restores keepDistance and
        /// keepDistanceBehavior for stop-and-spawn abilities.
        /// </summary>
        public ComponentTypeHandle<SeekTarget> seekTargetTypeHandle;
        /// <summary>
        /// Elite movement is optional like ChargeComponent. It is read only in the idle phase, for
        /// units whose ability has elite movement.
        /// </summary>
        public ComponentTypeHandle<EliteMovementComponent> eliteMoveTypeHandle;

        /// <summary>
        /// Every ecb call in this job passes the entity's query index as sort key. Entities
        /// returned by Instantiate are deferred placeholders that are valid only as targets of
        /// later commands recorded in this same buffer. That is how the spawned projectiles receive
        /// their position, rotation and data.
        /// </summary>
        public EntityCommandBuffer.ParallelWriter ecb;

        /// <summary>
        /// Requests that other systems carry out: speed changes, target tag changes, despawns,
        /// revives, muzzles, unit spawns and visual updates. The job only enqueues. Each command
        /// carries its ID, the entity or an item ID, and a payload.
        /// </summary>
        public NativeQueue<AbilityCommand>.ParallelWriter commandQueue;

        /// <summary>
        /// Spawn item settings keyed by the integer value of AbilitySpawnID. Lookups here go
        /// through the indexer without a ContainsKey test.
        /// </summary>
        [ReadOnly] public NativeParallelHashMap<int, SpawnAbilityItemInfo> itemHashMap;
        /// <summary>
        /// Projectile templates stored under the same spawn ID keys as itemHashMap. Each lookup
        /// yields a copy, which the job edits for one instance before writing it to the spawned
        /// entity.
        /// </summary>
        [ReadOnly] public NativeParallelHashMap<int, EnemyProjectileComponent> projectileHashMap;
        /// <summary>
        /// Per-enemy configuration keyed by the integer enemyID. In this job it supplies only the
        /// keep-distance values restored after a stop-and-spawn shot.
        /// </summary>
        [ReadOnly] public NativeParallelHashMap<int, EnemyAbilityInfo> enemyAbilityInfoHashMap;
        /// <summary>
        /// Combo definitions keyed by spawnID. Each blob holds a step count and, per step, a frame,
        /// a prefab entity and a projectile template. Both lookups in this job are guarded by
        /// ContainsKey.
        /// </summary>
        [ReadOnly] public NativeParallelHashMap<int, BlobAssetReference<ComboAttackInfo>> comboAttackInfoHashMap;
        /// <summary>
        /// This map and abilityArrayHashMap are only passed on to SwitchAbilityComponent, for units
        /// that have a non-zero ability collection.
        /// </summary>
        [ReadOnly] public NativeParallelHashMap<int, AbilityCollectionInfo> abilityCollectionHashMap;
        [ReadOnly] public NativeParallelHashMap<int, BlobAssetReference<AbilityDynamicCollectionInfo>> abilityArrayHashMap;

        /// <summary>
        /// Frame-wide inputs set before scheduling and shared by every entity. heroPos is the
        /// default aim point and the reference for range and facing checks. It is also an input to
        /// several random helpers.
        /// </summary>
        public float3 heroPos;
        /// <summary>
        /// Used together with heroPos to decide whether a unit is out of sight. This serves both
        /// the PhaseIfOutOfSight timer reset and OutOfSight activations.
        /// </summary>
        public float3 heroForward;
        /// <summary>
        /// Passed to the action and ground slam handlers. It is also used here to keep a suicide
        /// charge's end point inside the level.
        /// </summary>
        public float4 levelLayoutRect;
        /// <summary>
        /// Only the idle phase checks this flag. Abilities that are already operating or activating
        /// keep running after the hero dies, but no new activation begins.
        /// </summary>
        public bool isHeroDead;
        /// <summary>
        /// Seconds elapsed this frame. It is subtracted from ability timers in the idle phase and
        /// passed on to the action and elite handlers.
        /// </summary>
        public float deltaTime;
        /// <summary>
        /// Relative spread for randomised cooldowns. At 0 the factor range collapses to exactly 1,
        /// so every unit gets the plain cooldownTime.
        /// </summary>
        public float cooldownJitter;
        /// <summary>
        /// Base seed for this run. Adding the entity's index within the batch gives the per-entity
        /// seed that is passed to the random helpers.
        /// </summary>
        public int jobSeed;

        /// <summary>
        /// Components are edited through raw element pointers rather than the NativeArray indexers.
        /// The indexer returns a copy, so writes to it would be lost. Writes through the refs land
        /// in chunk memory, and reads such as translations[k] or rotations[k] see the same data.
        /// </summary>
        public unsafe void Execute(ArchetypeChunk batchInChunk, int batchIndex, int indexOfFirstEntityInQuery)
        {
            // Only ChargeComponent and EliteMovementComponent are checked with Has. The arrays
            // opened here are taken without a check, so the query has to guarantee these component
            // types on every chunk it matches.
            NativeArray<Entity> entities = batchInChunk.GetNativeArray(entityTypeHandle);
            // translations and rotations are also read by index further down, for example
            // translations[k]. Those reads see the same chunk memory that the translation and
            // rotation refs point at, including writes made earlier in the frame.
            NativeArray<Translation> translations = batchInChunk.GetNativeArray(translationTypeHandle);
            NativeArray<AnimatorComponent> animators = batchInChunk.GetNativeArray(animatorTypeHandle);
            NativeArray<Rotation> rotations = batchInChunk.GetNativeArray(rotationTypeHandle);
            NativeArray<AbilityComponent> abilities = batchInChunk.GetNativeArray(abilityTypeHandle);
            NativeArray<FrameControlComponent> frameControls = batchInChunk.GetNativeArray(frameControlTypeHandle);
            NativeArray<UnitMoveComponent> unitMoves = batchInChunk.GetNativeArray(unitMoveTypeHandle);
            NativeArray<UnitStatComponent> unitStats = batchInChunk.GetNativeArray(unitStatTypeHandle);
            NativeArray<DisplayFrame> displayFrames = batchInChunk.GetNativeArray(displayFrameTypeHandle);
            NativeArray<AnimationDataComponent> animationDataComponents = batchInChunk.GetNativeArray(animationDataTypeHandle);
            NativeArray<SeekTarget> seekTargets = batchInChunk.GetNativeArray(seekTargetTypeHandle);

            // These pointers must stay valid for the whole loop. Adding or removing components
            // inside this job would invalidate them, which is why every structural change is
            // recorded in ecb.
            void* chunkAbilityComponents = NativeArrayUnsafeUtility.GetUnsafePtr(abilities);
            // Each pointer addresses the first element of its column. ArrayElementAsRef with k
            // then yields a ref to the kth entity's component.
            void* chunkAnimatorComponents = NativeArrayUnsafeUtility.GetUnsafePtr(animators);
            void* chunkFrameControlComponents = NativeArrayUnsafeUtility.GetUnsafePtr(frameControls);
            void* chunkUnitMoveComponents = NativeArrayUnsafeUtility.GetUnsafePtr(unitMoves);
            void* chunkUnitStatComponents = NativeArrayUnsafeUtility.GetUnsafePtr(unitStats);
            void* chunkRotationComponents = NativeArrayUnsafeUtility.GetUnsafePtr(rotations);
            void* chunkTranslationComponents = NativeArrayUnsafeUtility.GetUnsafePtr(translations);
            void* chunkDisplayFrameComponents = NativeArrayUnsafeUtility.GetUnsafePtr(displayFrames);
            void* chunkAnimationDataComponents = NativeArrayUnsafeUtility.GetUnsafePtr(animationDataComponents);
            // GetUnsafePtr asks the safety system for write access, which matches the in-place
            // edits made through the refs below.
            void* chunkSeekTargetComponents = NativeArrayUnsafeUtility.GetUnsafePtr(seekTargets);

            // Each iteration handles one entity from start to finish. The many continue statements
            // below end the work for the current entity and move to the next one. Whatever flags
            // and timers were set before the continue stay as they are for the next frame.
            for (int k = 0; k < batchInChunk.Count; k++)
            {
                // The ecb sort key is the entity's query index. Commands recorded for one entity
                // therefore play back grouped and in a stable order, whatever the thread
                // scheduling.
                var unfilteredChunkIndex = indexOfFirstEntityInQuery + k;
                // The seed differs within a batch, but the same k repeats it in every batch. The
                // random helpers below also take the entity and a position, so different entities
                // do not end up with identical rolls.
                var seed = jobSeed + k;
                ref var ability = ref UnsafeUtility.ArrayElementAsRef<AbilityComponent>(chunkAbilityComponents, k);
                ref var animator = ref UnsafeUtility.ArrayElementAsRef<AnimatorComponent>(chunkAnimatorComponents, k);
                ref var frameControl = ref UnsafeUtility.ArrayElementAsRef<FrameControlComponent>(chunkFrameControlComponents, k);
                ref var unitMove = ref UnsafeUtility.ArrayElementAsRef<UnitMoveComponent>(chunkUnitMoveComponents, k);
                ref var unitStat = ref UnsafeUtility.ArrayElementAsRef<UnitStatComponent>(chunkUnitStatComponents, k);
                ref var rotation = ref UnsafeUtility.ArrayElementAsRef<Rotation>(chunkRotationComponents, k);
                ref var translation = ref UnsafeUtility.ArrayElementAsRef<Translation>(chunkTranslationComponents, k);

                ref var displayFrame = ref UnsafeUtility.ArrayElementAsRef<DisplayFrame>(chunkDisplayFrameComponents, k);
                ref var animationDataComponent = ref UnsafeUtility.ArrayElementAsRef<AnimationDataComponent>(chunkAnimationDataComponents, k);
                ref var seekTarget = ref UnsafeUtility.ArrayElementAsRef<SeekTarget>(chunkSeekTargetComponents, k);
                // The entity value is read once and reused as the ecb target, the subject of
                // queued commands and a random seed input.
                var entity = entities[k];

                // The collection switch runs first so that the rest of this frame works on the
                // ability that was swapped in. Only units with a non-zero abilityCollectionID take
                // part in switching.
                if (unitStat.abilityCollectionID != 0)
                {
                    // This runs before any phase logic, so the phase checks in this same frame
                    // already see a swapped-in ability. The switch receives the seed and the
                    // current position and rotation, and it may write ability, unitStat, animator,
                    // unitMove and seekTarget.
                    UnitAbilitySystem.SwitchAbilityComponent(
                        entity,
                        seed,
                        ref ability,
                        ref unitStat,
                        ref animator,
                        ref unitMove,
                        ref seekTarget,
                        in abilityCollectionHashMap,
                        in abilityArrayHashMap,
                        translation.Value,
                        rotation.Value
                        );
                }

                // ChargeComponent is optional per archetype. Every use is behind Has, and chunks
                // without it skip every charge-related branch.
                if (batchInChunk.Has(chargeTypeHandle))
                {
                    // Every branch that needs ChargeComponent re-opens the array and pointer in
                    // the same way. They all address the same chunk column, so a write made
                    // through one ref is visible through the next.
                    var chunkChargeComponents = batchInChunk.GetNativeArray(chargeTypeHandle);
                    void* chunkChargeComponent
                        = NativeArrayUnsafeUtility.GetUnsafePtr(chunkChargeComponents);
                    ref var charge
                        = ref UnsafeUtility.ArrayElementAsRef<ChargeComponent>(chunkChargeComponent, k);

                    if (charge.chargePattern == UnitChargePattern.StationaryAndRotate
                        && charge.chargeBehaviour == UnitChargeBehaviour.SpawnProjectileBetweenInterval)
                    {
                        // boolParameter is a one-shot signal from the stationary-and-rotate charge
                        // pattern. It re-arms an ability only after that ability has fired at
                        // least once. Clearing it here means one signal causes one activation.
                        if (charge.boolParameter
                            && ability.activationCount > 0)
                        {
                            // isOperating is checked next, so for a unit that is not operating
                            // this re-arm takes effect in the same frame: the activating branch
                            // below runs with the flag just set.
                            ability.isActivating = true;
                            charge.boolParameter = false;
                        }
                    }
                }

                // The operating phase takes precedence. While it is set, none of the activation or
                // idle checks below run for this entity.
                if (ability.isOperating)
                {
                    // For this action the timer is forced back to 0 on every frame the unit is in
                    // the hero's view. Only unbroken time out of sight adds up.
                    if (ability.actionID == AbilityActionID.PhaseIfOutOfSight)
                    {
                        // Reads the position through the array rather than the ref. Both see the
                        // same chunk data.
                        if (!VectorKit.IsOutOfSight(heroPos, heroForward, translations[k].Value))
                        {
                            ability.timer = 0f;
                        }
                    }

                    // While the ability is operating, the action handler owns it. Whatever the
                    // handler sets on the phase flags, such as clearing isOperating, is acted on
                    // in a later frame, because this entity takes no other branch this frame.
                    UnitAbilitySystem.ActionAbilityHandler(
                        unfilteredChunkIndex,
                        entity,
                        ecb,
                        ref ability,
                        ref unitMove,
                        ref unitStat,
                        ref frameControl,
                        ref commandQueue,
                        deltaTime,
                        ref displayFrame,
                        ref animationDataComponent,
                        ref animator,
                        heroPos,
                        heroForward,
                        levelLayoutRect,
                        translation.Value,
                        rotation.Value,
                        comboAttackInfoHashMap,
                        in itemHashMap,
                        in projectileHashMap
                        );
                }
                else
                {
                    // Activating phase. allowCountActivation decides whether this frame commits
                    // the activation: the count goes up, the cooldown restarts, and the spawn or
                    // action runs.
                    if (ability.isActivating)
                    {
                        // If no case below sets this flag, the commit block is skipped and
                        // isActivating stays set. The same checks then run again next frame.
                        bool allowCountActivation = false;

                        // Death-triggered abilities take priority over the other conditions once
                        // the unit is flagged as dead.
                        if ((ability.activationCondition == UnitAbilityActivationCondition.UponDeath
                            || ability.autoActivateOnDeath)
                            && unitMove.die)
                        {
                            // Clearing keepAlive releases the hold set in the idle phase, so the
                            // unit can finish dying after this frame.
                            unitMove.keepAlive = false;
                            // A generic death ability counts only on its first activation. The two
                            // action IDs below override this and always count.
                            allowCountActivation = ability.activationCount == 0;

                            if (ability.actionID == AbilityActionID.SpawnEntityUponDeath)
                            {
                                // A nil additionalSpawnID keeps the primary spawnID, so the death
                                // spawn falls back to the ability's normal item.
                                if (ability.additionalSpawnID != AbilitySpawnID.Entity_nil)
                                {
                                    // The swap is written to the ability itself, so spawnID keeps
                                    // pointing at the additional item after this death activation.
                                    ability.spawnID = ability.additionalSpawnID;
                                }

                                // The map indexer requires spawnID to be a key in itemHashMap. A
                                // missing key throws rather than returning a default.
                                if (itemHashMap[(int)ability.spawnID].spawnInfo.hasIndicator)
                                {
                                    // The indicator call receives heroPos together with the unit's
                                    // position and rotation. It records through ecb and gets
                                    // frameControl by ref.
                                    UnitAbilitySystem.SpawnIndicators(
                                        unfilteredChunkIndex,
                                        entity,
                                        in itemHashMap,
                                        ref ability,
                                        ref frameControl,
                                        ecb,
                                        heroPos,
                                        translation.Value,
                                        rotation.Value,
                                        in projectileHashMap
                                    );
                                }

                                allowCountActivation = true;
                            }
                            else if (ability.actionID == AbilityActionID.SuicideCharge)
                            {
                                // Turning the suicide charge into a spawn sends it through the
                                // SpawnEntity block of the commit step. Its item is therefore
                                // emitted as the unit dies, and the perform-action suicide branch
                                // does not run.
                                ability.abilityType = UnitAbilityType.SpawnEntity;
                                allowCountActivation = true;
                            }
                            else
                            {
                                // Unlike the branch above, this copies additionalSpawnID even when
                                // it is nil.
                                ability.spawnID = ability.additionalSpawnID;
                            }
                        }
                        else if (ability.activationCondition == UnitAbilityActivationCondition.FrameReady)
                        {
                            // The animation frame has reached the ability's frame, so the
                            // activation counts. Any seek that was started to reach this frame is
                            // cancelled so the frame controller stops jumping.
                            if (displayFrame.Value >= ability.targetFrame)
                            {
                                // Example: with targetFrame 12 the activation counts on the first
                                // frame in which displayFrame reports 12 or more. A later frame is
                                // accepted too, so a skipped frame does not block the activation.
                                allowCountActivation = true;

                                if (ability.useSeekFrame
                                    && frameControl.seekFrame)
                                {
                                    // The seek is cleared only when the ability itself uses
                                    // seeking, so a seek started for another reason is left alone.
                                    frameControl.seekFrame = false;
                                    // targetFrame is reset together with the flag, so no stale
                                    // frame remains for the next seek.
                                    frameControl.targetFrame = 0;
                                }
                            }
                            else if (frameControl.trackCount > 1
                                && frameControl.targetTrack == 0
                                && unitMove.isStationary
                                && ability.targetFrame > frameControl.tracks[0]
                                && !ability.hasComboAtk)
                            {
                                // This case counts the activation without waiting for
                                // displayFrame. It applies when the unit stands still on track 0
                                // of a controller with more than one track and targetFrame is
                                // greater than tracks[0]. Combo abilities are excluded.
                                allowCountActivation = true;
                            }
                            else if (ability.activationType == UnitAbilityActivationType.AnimStateBased
                                && !animator.isTriggering
                                && animator.currentState != ability.targetAnimStateID
                                && !ability.hasComboAtk)
                            {
                                // Third case: a state-driven ability counts once the animator has
                                // stopped triggering and is no longer in the ability's target
                                // state. Combo abilities are excluded here as well.
                                allowCountActivation = true;

                                // Stop-and-spawn spawns never reach the commit block from this
                                // case. allowCountActivation is already true, but every path below
                                // ends with continue, which skips the commit.
                                if (ability.abilityType == UnitAbilityType.SpawnEntity
                                    && ability.stopAndSpawn)
                                {
                                    // Each continue in this block leaves isActivating set. The
                                    // same entity is re-examined next frame until the hero is
                                    // within the parameters.w forward check.
                                    if (!UnitAbilitySystem.IsHeroForward(
                                        heroPos,
                                        translation.Value,
                                        rotation.Value,
                                        unitStat.parameters.w)
                                        || animator.isTriggering
                                        || animator.currentState == ability.targetAnimStateID) continue;

                                    // Abilities that do not need the hero ahead re-trigger the
                                    // attack state only when the hero is outside the wider
                                    // parameters.z check. Either way the frame ends here without
                                    // counting.
                                    if (!UnitAbilitySystem.AbilityRequireHeroForward(ability.actionID))
                                    {
                                        if (!UnitAbilitySystem.IsHeroForward(
                                            heroPos,
                                            translation.Value,
                                            rotation.Value,
                                            unitStat.parameters.z))
                                        {
                                            // Re-triggering sets the state request and the trigger
                                            // flag together. The guard above then keeps the next
                                            // frame waiting while the trigger or the target state
                                            // is active.
                                            animator.triggerState = ability.targetAnimStateID;
                                            animator.isTriggering = true;
                                        }
                                        continue;
                                    }

                                    // Abilities that need the hero ahead always re-trigger the
                                    // target state and wait for it to play again.
                                    animator.triggerState = ability.targetAnimStateID;
                                    animator.isTriggering = true;
                                    // As in the branch above, isActivating is left set, so the
                                    // forward checks run again on the next frame.
                                    continue;
                                }
                            }
                        }
                        else if (ability.activationCondition == UnitAbilityActivationCondition.OutOfSight)
                        {
                            // An out-of-sight activation was already validated when it was raised
                            // in the idle phase, so it always counts.
                            allowCountActivation = true;
                        }
                        else if (ability.activationType == UnitAbilityActivationType.OneTime
                           && ability.abilityType == UnitAbilityType.SpawnEntity
                           && ability.actionID == AbilityActionID.SpawnEntityOneTimeByCooldown
                           && ability.timer < 0f)
                        {
                            // A one-time cooldown spawn counts once its timer has gone negative.
                            allowCountActivation = true;
                        }

                        if (allowCountActivation)
                        {
                            // The flag is cleared first, so any branch below that needs to wait
                            // another frame has to set it again. The hound and suicide charges do
                            // this.
                            ability.isActivating = false;
                            // activationCount is what later gates one-time abilities, the charge
                            // re-arm above and the stationary and knockback releases in the idle
                            // phase.
                            ability.activationCount++;

                            // Only one-time abilities get a new cooldown here. State-driven frame
                            // abilities restart theirs when the skill roll happens in the idle
                            // phase.
                            if (ability.activationType == UnitAbilityActivationType.OneTime)
                            {
                                // The cooldown is scaled by a factor in [1 - jitter, 1 + jitter),
                                // so enemies spread out instead of firing in sync. For example,
                                // cooldownTime 4 with cooldownJitter 0.25 gives a timer between 3
                                // and 5.
                                ability.timer = ability.cooldownTime * VectorKit.GetRandom(entities[k], heroPos).NextFloat(1f - cooldownJitter, 1f + cooldownJitter);
                            }

                            if (unitStat.abilityCollectionID != 0)
                            {
                                // Marks the unit so the collection switch at the top of the next
                                // frame can pick another ability.
                                unitStat.isAbilitySwitch = true;
                            }

                            // Without smooth wrapping the frame controller is sent straight back
                            // to track 0. With it, the controller wraps to the start of its
                            // current track.
                            if (ability.smoothWrapAnimation == false)
                            {
                                // The idle phase releases stationary units and knockback
                                // resistance only once currentTrackId reads 0. This request to
                                // return to track 0 is what lets those releases happen later.
                                frameControl.targetTrack = 0;
                            }
                            else
                            {
                                frameControl.wrapToBeginning = true;
                            }

                            // A removal ability kills its own unit. keepAlive is cleared together
                            // with die, so the idle-phase hold cannot catch this death and fire a
                            // death ability.
                            if (ability.removalOnActivation)
                            {
                                // A perform-action ability that still has a spawn item is turned
                                // into a spawn so that the item is emitted in the block below, in
                                // the same frame the unit dies.
                                if (ability.abilityType == UnitAbilityType.PerformAction
                                    && (ability.spawnID != AbilitySpawnID.Entity_nil
                                    || ability.additionalSpawnID != AbilitySpawnID.Entity_nil))
                                {
                                    // Example: a perform-action ability with spawnID nil but an
                                    // additionalSpawnID set still becomes a spawn. The spawn block
                                    // then looks up its item by spawnID, not by additionalSpawnID.
                                    ability.abilityType = UnitAbilityType.SpawnEntity;
                                }

                                // Hack: for turning into another unit
                                if (ability.actionID == AbilityActionID.SpawnEntityOneTimeByCooldown
                                    && animationDataComponent.animationDataRef.Value.GetStateIndex(AnimStateID.TurnIntoOtherUnit) != -1)
                                {
                                    // The flag is set only when the unit's animation data has a
                                    // TurnIntoOtherUnit state. GetStateIndex reports -1 when the
                                    // state is missing.
                                    ability.useAnimTurnIntoOtherUnit = true;
                                }

                                // Both flags are set in the same frame, before the spawn block, so
                                // the spawn below happens in the frame the unit is marked dead.
                                unitMove.keepAlive = false;
                                unitMove.die = true;
                            }

                            // abilityType may have been changed earlier in this frame, by the
                            // death branch for a suicide charge or by the removal step. The check
                            // reads the current value.
                            if (ability.abilityType == UnitAbilityType.SpawnEntity)
                            {
                                // The item is read by value. Edits to a.spawnInfo below affect
                                // only this activation and never the map.
                                SpawnAbilityItemInfo a = itemHashMap[(int)ability.spawnID];

                                // A Nil spawn mode means the item defines nothing to emit. The
                                // activation still counts, but nothing is spawned.
                                if (a.spawnInfo.spawnMode != AbilitySpawnMode.Nil)
                                {
                                    // The charge re-arm signal is cleared only when something is
                                    // actually emitted. A Nil spawn mode skips this step.
                                    if (batchInChunk.Has(chargeTypeHandle))
                                    {
                                        var chunkChargeComponents = batchInChunk.GetNativeArray(chargeTypeHandle);
                                        void* chunkChargeComponent
                                            = NativeArrayUnsafeUtility.GetUnsafePtr(chunkChargeComponents);
                                        ref var charge
                                            = ref UnsafeUtility.ArrayElementAsRef<ChargeComponent>(chunkChargeComponent, k);

                                        // The re-arm signal is cleared at the moment of spawning,
                                        // so a signal raised earlier in this frame cannot trigger
                                        // a second spawn.
                                        if (charge.chargePattern == UnitChargePattern.StationaryAndRotate
                                         && charge.chargeBehaviour == UnitChargeBehaviour.SpawnProjectileBetweenInterval)
                                        {
                                            charge.boolParameter = false;
                                        }
                                    }

                                    // The amount and max computed from this generator are used by
                                    // the Normal branch. The ComboAttack branch reseeds and
                                    // recomputes them for the matched step.
                                    Random r = VectorKit.GetRandom(entity, seed, translation.Value);
                                    // Random.NextInt has an exclusive upper bound. amountInArc (2,
                                    // 5) gives 2 to 4 projectiles. Only scattered mode spawns that
                                    // many; every other mode spawns a single instance.
                                    int amount = r.NextInt(a.spawnInfo.amountInArc.x, a.spawnInfo.amountInArc.y);
                                    // Example: amountInArc (3, 3) gives amount 3, because NextInt
                                    // with equal bounds returns the lower bound. A scattered item
                                    // then spawns 3 instances, and any other mode spawns 1.
                                    int max = a.spawnInfo.projectileSpawnMode == ProjectileAbilitySpawnMode.Scattered
                                        ? amount : 1;

                                    #region Normal Projectile / Melee Attack 
                                    // Normal covers both ranged projectiles and melee hits. The
                                    // item's projectileSpawnMode chooses scatter or melee
                                    // behaviour inside the loop.
                                    if (a.spawnInfo.spawnMode == AbilitySpawnMode.Normal)
                                    {
                                        // One iteration per instance. Values that must differ per
                                        // instance, such as the scatter direction, the homing
                                        // delay and the rotation, are computed from i.
                                        for (int i = 0; i < max; i++)
                                        {
                                            // A fresh template copy is taken on each iteration, so
                                            // per-instance edits to e never carry over to the next
                                            // projectile.
                                            EnemyProjectileComponent e = projectileHashMap[(int)ability.spawnID];

                                            // The prefab comes from the item entry, while the
                                            // projectile data written later comes from
                                            // projectileHashMap under the same spawnID.
                                            Entity ent = ecb.Instantiate(unfilteredChunkIndex, a.entity);
                                            // spawnOffset is in the unit's local space. The
                                            // transform puts it in world space using the unit's
                                            // current rotation and position.
                                            float4x4 unitTransformMatrix = new float4x4(new float3x3(rotations[k].Value), translations[k].Value);
                                            // Example: a unit at (10, 0, 5) with identity rotation
                                            // and spawnOffset (0, 1, 2) gives origin (10, 1, 7).
                                            float3 origin = math.transform(unitTransformMatrix, a.spawnInfo.spawnOffset);

                                            // A non-zero forward distance pushes the origin either
                                            // toward the hero or along the unit's own facing.
                                            if (a.spawnInfo.scaleForwardDistance != 0f)
                                            {
                                                if (!a.spawnInfo.followUnitForwardDirection)
                                                {
                                                    // The push follows the full direction to the hero,
                                                    // including any height difference. Example: with
                                                    // scaleForwardDistance 1.5 and the hero straight
                                                    // ahead, the origin moves 1.5 units toward it.
                                                    origin += math.normalize(heroPos - origin) * a.spawnInfo.scaleForwardDistance;
                                                }
                                                else
                                                {
                                                    // This moves along the unit's own facing instead,
                                                    // ignoring where the hero is.
                                                    origin += math.mul(rotation.Value, math.forward()) * a.spawnInfo.scaleForwardDistance;
                                                }
                                            }

                                            #region Hack

                                            // ChargingProjectileOnDelay switches back to
                                            // PerformAction so that its next activation goes
                                            // through the indicator setup in the idle phase again.
                                            // Projectiles that check height spawn at the indicated
                                            // ground position with a horizontal jitter of up to
                                            // ±jitterRadius on x and z.
                                            if (ability.actionID == AbilityActionID.ChargingProjectileOnDelay)
                                            {
                                                // The loop keeps running for the remaining
                                                // instances. The type change affects the next
                                                // activation, not this one.
                                                ability.abilityType = UnitAbilityType.PerformAction;

                                                unitMove.isKnockbackResist = false;
                                                // Only the local item copy changes. Aiming below
                                                // therefore uses the hero or indicated direction for
                                                // the remaining instances of this activation, while
                                                // the map entry keeps its setting.
                                                a.spawnInfo.followUnitForwardDirection = false;

                                                Random rTemp = VectorKit.GetRandom(entity, translations[k].Value);
                                                float jitter = a.spawnInfo.jitterRadius;

                                                if (a.spawnInfo.projectileSpawnMode == ProjectileAbilitySpawnMode.Melee)
                                                {
                                                    // For this action the melee range is taken from the
                                                    // projectile's own radius rather than the item
                                                    // setting.
                                                    a.spawnInfo.meleeAttackRange = e.radius;
                                                }

                                                // x and z are replaced by the indicated position,
                                                // while y keeps the origin height from the spawn
                                                // offset. Example: origin (2, 1, 3) and
                                                // indicatedSpawnPos (8, 0, -4) with jitter 0 give
                                                // (8, 1, -4).
                                                if (e.checkHeight)
                                                {
                                                    origin.x = ability.indicatedSpawnPos.x;
                                                    origin.z = ability.indicatedSpawnPos.z;
                                                    origin += new float3(
                                                        rTemp.NextFloat(-jitter, jitter),
                                                        0f,
                                                        rTemp.NextFloat(-jitter, jitter)
                                                    );
                                                }
                                            }

                                            // Hack: for disappearing when die
                                            if (ability.actionID == AbilityActionID.TeleportNearPlayer)
                                            {
                                                // TeleportNearPlayer ends the ability outright: the
                                                // flags are reset and the cooldown restarts. The
                                                // three commands are queued in order: retag the
                                                // target, hide the display, then despawn.
                                                ability.abilityType = UnitAbilityType.PerformAction;
                                                // Clearing both phase flags and restarting the
                                                // cooldown returns the unit to the idle phase next
                                                // frame. The queued commands below carry out the
                                                // actual disappearance.
                                                ability.isOperating = false;
                                                ability.isActivating = false;
                                                ability.timer = ability.cooldownTime;
                                                unitMove.isKnockbackResist = false;

                                                // Each of the three commands carries both the entity
                                                // and the enemy ID taken from unitMove.
                                                commandQueue.Enqueue(new AbilityCommand
                                                {
                                                    commandType = AbilityCommand.AbilityCommandID.EnemyTargetTagChange,
                                                    entity = entity,
                                                    entityID = (int)unitMove.enemyID
                                                });

                                                commandQueue.Enqueue(new AbilityCommand
                                                {
                                                    commandType = AbilityCommand.AbilityCommandID.DisplayDisappear,
                                                    entity = entity,
                                                    entityID = (int)unitMove.enemyID
                                                });

                                                commandQueue.Enqueue(new AbilityCommand
                                                {
                                                    commandType = AbilityCommand.AbilityCommandID.EnemyDespawn,
                                                    entity = entity,
                                                    entityID = (int)unitMove.enemyID
                                                });
                                            }
                                            #endregion

                                            // Set bullet position
                                            ecb.SetComponent(unfilteredChunkIndex, ent, new Translation { Value = origin });

                                            // Without inheritDirection the spawned entity keeps
                                            // its prefab rotation, unless the scatter step below
                                            // sets one.
                                            if (a.spawnInfo.inheritDirection)
                                            {
                                                // The spawned entity copies the unit's current
                                                // rotation.
                                                ecb.SetComponent(unfilteredChunkIndex, ent, new Rotation { Value = rotation.Value });
                                            }

                                            // Hack: for aiming mode
                                            if (ability.actionID == AbilityActionID.AimingFollowPlayer)
                                            {
                                                // Aiming abilities drop back to PerformAction and
                                                // unlock rotation so the unit can turn toward the
                                                // hero again after firing.
                                                ability.abilityType = UnitAbilityType.PerformAction;
                                                // Both writes set fixed values, so repeating them
                                                // for later instances in the loop changes nothing
                                                // further.
                                                unitMove.lockRotation = false;
                                            }
                                            // LocalToWorld is written along with Translation and
                                            // Rotation, so the new entity is drawn and queried at
                                            // its spawn point before the transform systems run for
                                            // it.
                                            ecb.SetComponent(unfilteredChunkIndex, ent, new LocalToWorld { Value = new float4x4(new float3x3(rotation.Value), origin) });

                                            // From here to the muzzle request, the local template
                                            // e is filled in for this instance. Nothing reaches
                                            // the spawned entity until the SetComponent that
                                            // follows these steps.
                                            if (a.spawnInfo.spawnMode == AbilitySpawnMode.Normal)
                                            {
                                                // dir starts as the full vector from origin to hero.
                                                // The indicator, height, aiming and scatter steps
                                                // below may replace or adjust it.
                                                float3 dir = heroPos - origin;

                                                // Unit projectile damage is the default. An item
                                                // override applies only when it is positive, and it
                                                // is then scaled by the unit's damageMod.
                                                float damage = unitStat.damageProjectile;

                                                if (a.spawnInfo.isDamageOveride && a.spawnInfo.projectileDamage > 0f)
                                                {
                                                    // Example: projectileDamage 10 and damageMod 1.5
                                                    // give 15. Without the override flag, or with
                                                    // projectileDamage 0 or below, the unit's
                                                    // damageProjectile is used unchanged.
                                                    damage = a.spawnInfo.projectileDamage * unitStat.damageMod;
                                                }


                                                e.damage = damage;

                                                // When the spawned item is the additional one,
                                                // damage is scaled by abilityParameter.w. For
                                                // example, w = 0.5 halves it.
                                                if (ability.spawnID == ability.additionalSpawnID)
                                                {
                                                    // The test compares IDs. When spawnID and
                                                    // additionalSpawnID name the same item, every spawn
                                                    // of that item is scaled.
                                                    e.damage = damage * ability.abilityParameter.w;
                                                }

                                                // delay, startPosition and targetPosition describe
                                                // the flight. targetPosition may later be replaced
                                                // by the indicated position or by the curve target.
                                                e.delay = a.spawnInfo.projectileDelay;
                                                e.startPosition = origin;
                                                e.targetPosition = heroPos;
                                                // Arcing or height-checked projectiles that survive
                                                // a hit deal no direct damage. Their damage moves
                                                // into birthPropDamage instead.
                                                if (e.checkHeight || e.bezier)
                                                {
                                                    if (!e.destroyOnHit)
                                                    {
                                                        // Example: a bezier projectile with damage 20 and
                                                        // destroyOnHit false ends with damage 0 and
                                                        // birthPropDamage 20.
                                                        e.birthPropDamage = e.damage;
                                                        e.damage = 0f;
                                                    }
                                                }

                                                // A bezier projectile's indicator is spawned on the
                                                // first iteration only. Clearing the local flag
                                                // stops later scattered instances from spawning more
                                                // indicators. Other indicator items aim at the
                                                // indicated position instead of the hero.
                                                if (e.bezier
                                                    && a.spawnInfo.hasIndicator)
                                                {
                                                    // The indicator call receives heroPos together with
                                                    // the unit's position and rotation. The indicator is
                                                    // recorded through ecb.
                                                    UnitAbilitySystem.SpawnIndicators(
                                                        unfilteredChunkIndex,
                                                        entity,
                                                        in itemHashMap,
                                                        ref ability,
                                                        ref frameControl,
                                                        ecb,
                                                        heroPos,
                                                        translation.Value,
                                                        rotation.Value,
                                                        in projectileHashMap
                                                    );
                                                    a.spawnInfo.hasIndicator = false;
                                                }
                                                else if (a.spawnInfo.hasIndicator)
                                                {
                                                    // Aim and target switch to the stored
                                                    // indicatedSpawnPos, for example the hero position
                                                    // saved when a charging projectile was set up in the
                                                    // idle phase.
                                                    dir = ability.indicatedSpawnPos - origin;
                                                    e.targetPosition = ability.indicatedSpawnPos;
                                                }

                                                #region On Height
                                                // Projectiles that do not check height fly level.
                                                // Their vertical difference to the hero is dropped
                                                // before normalising.
                                                if (!e.checkHeight)
                                                {
                                                    // Example: with the hero 2 units above the origin
                                                    // and 4 ahead, dir becomes (0, 0, 4) before
                                                    // normalising, so the projectile travels flat.
                                                    dir.y = 0f;
                                                }
                                                #endregion

                                                #region Homing
                                                // Homing delays are spread across the volley. With
                                                // max = 4, y = 0.2 and z = 0.8, instance 0 gets 0.35
                                                // and instance 3 gets 0.8. Both bounds must be
                                                // positive to apply.
                                                if (e.homing
                                                    && e.homingParameter.y > 0f
                                                    && e.homingParameter.z > 0f)
                                                {
                                                    // With max 1 the lerp factor is 1, so a single
                                                    // homing projectile gets homingParameter.z.
                                                    e.delayHoming = math.lerp(e.homingParameter.y, e.homingParameter.z, (i + 1f) / max);
                                                }
                                                #endregion

                                                // The direction is normalised before the facing and
                                                // scatter overrides, which expect a unit vector.
                                                dir = math.normalize(dir);

                                                #region Aiming
                                                if (a.spawnInfo.followUnitForwardDirection)
                                                {
                                                    // This replaces the hero or indicated direction
                                                    // entirely. A unit quaternion applied to
                                                    // math.forward already gives length 1, so no further
                                                    // normalising is needed.
                                                    dir = math.mul(
                                                        rotation.Value,
                                                        math.forward()
                                                    );
                                                }
                                                #endregion

                                                #region Scatter
                                                // Scatter fans the amount instances across the arc
                                                // (in degrees) around the aim direction. Each
                                                // instance also gets a rotation matching its own
                                                // direction. A single projectile keeps the plain
                                                // aim.
                                                if (a.spawnInfo.projectileSpawnMode == ProjectileAbilitySpawnMode.Scattered && amount > 1)
                                                {
                                                    // arc is stored in degrees and converted here.
                                                    // Instance i of amount gets its own direction within
                                                    // that arc.
                                                    dir = VectorKit.SpreadedDirectionInArc(
                                                        dir,
                                                        math.radians(a.spawnInfo.arc),
                                                        i,
                                                        amount
                                                    );

                                                    // Only scattered instances get a rotation from their
                                                    // own direction. Other instances keep the inherited
                                                    // or prefab rotation.
                                                    ecb.SetComponent(
                                                        unfilteredChunkIndex,
                                                        ent,
                                                        new Rotation
                                                        {
                                                            Value = quaternion.LookRotation(
                                                                dir,
                                                                math.up()
                                                            )
                                                        }
                                                    );
                                                }
                                                #endregion

                                                #region Melee / Hack: Multi-Hit on spawn
                                                // The melee hit radius comes from the item. When the
                                                // radius grows over time, x holds the target radius
                                                // and z holds 0.2.
                                                if (a.spawnInfo.projectileSpawnMode == ProjectileAbilitySpawnMode.Melee)
                                                {
                                                    // Melee hits use the item's range as their radius.
                                                    // For charging projectiles that range was first
                                                    // replaced by the projectile radius above.
                                                    e.radius = a.spawnInfo.meleeAttackRange;

                                                    if (e.RadiusOverTime)
                                                    {
                                                        // Example: meleeAttackRange 3 gives radiusParameter
                                                        // (3, 0, 0.2, 0).
                                                        e.radiusParameter = new float4(a.spawnInfo.meleeAttackRange, 0f, .2f, 0f);
                                                    }
                                                }
                                                #endregion

                                                // Recorded before the curve step, which may replace
                                                // it.
                                                e.direction = dir;

                                                // A curve-following projectile aims at a point the
                                                // same distance away as the hero, but straight along
                                                // dir from the unit's own position, at the start
                                                // height. A point closer than withinRadius is pushed
                                                // out to withinRadius. For example, hero 3 away and
                                                // withinRadius 5 gives a target 5 away. The
                                                // direction is then recomputed from the start
                                                // position.
                                                if (e.followCurve)
                                                {
                                                    // The frame is placed at the unit's position rather
                                                    // than at origin, and it faces dir. Its local z axis
                                                    // is therefore the aim line through the unit.
                                                    var startRotateMatrix = new float4x4(new float3x3(quaternion.LookRotation(dir, math.up())), translation.Value);

                                                    // Example: a startPosition 6 units from
                                                    // targetPosition puts the new target 6 units along
                                                    // dir from the unit.
                                                    e.targetPosition = math.transform(
                                                        startRotateMatrix,
                                                        new float3(0, 0, math.distance(e.startPosition, e.targetPosition))
                                                    );
                                                    // Levelled to the start height, so the curve target
                                                    // lies at launch height.
                                                    e.targetPosition.y = e.startPosition.y;

                                                    if (math.distance(e.targetPosition, e.startPosition) < ability.withinRadius)
                                                    {
                                                        // heroTemp holds the unit's own position, levelled
                                                        // to the target height. The push-out direction runs
                                                        // from it toward the target and falls back to world
                                                        // forward when the two points coincide.
                                                        var heroTemp = translation.Value;
                                                        heroTemp.y = e.targetPosition.y;
                                                        float3 forwardTemp
                                                            = math.normalizesafe(
                                                                e.targetPosition - heroTemp,
                                                                math.forward()
                                                            );
                                                        // The push-out distance is measured from
                                                        // startPosition, not from the unit position that was
                                                        // used to choose the direction.
                                                        e.targetPosition = e.startPosition + (forwardTemp * ability.withinRadius);
                                                    }
                                                    // e.direction now points from the start to the final
                                                    // curve target instead of along the aim line.
                                                    e.direction = math.normalize(e.targetPosition - e.startPosition);
                                                }

                                                // The component is written after all per-instance
                                                // edits so that the finished copy is what gets
                                                // played back.
                                                ecb.SetComponent(unfilteredChunkIndex, ent, e);

                                                if (a.spawnInfo.randomizeGameTimeFirstFrame)
                                                {
                                                    // A random start offset in [0, 360) keeps identical
                                                    // projectiles from animating in lockstep.
                                                    ecb.SetComponent(
                                                        unfilteredChunkIndex,
                                                        ent,
                                                        new GameTimeFirstFrame
                                                        {
                                                            Value = VectorKit.GetRandom(ent, origin)
                                                                .NextFloat(0f, 360f)
                                                        }
                                                    );
                                                }

                                                if (a.spawnInfo.hasMuzzle)
                                                {
                                                    // The muzzle effect is requested per instance at the
                                                    // origin, facing the final direction.
                                                    commandQueue.Enqueue(new AbilityCommand
                                                    {
                                                        commandType = AbilityCommand.AbilityCommandID.SpawnMuzzle,
                                                        entityID = (int)a.spawnInfo.muzzleID,
                                                        position = origin,
                                                        rotation = quaternion.LookRotation(
                                                            dir,
                                                            math.up()
                                                        )
                                                    });
                                                }
                                            }
                                        }

                                        // Stop-and-spawn restores the enemy's configured
                                        // keep-distance settings after firing. The idle phase
                                        // zeroes them while the hero is not ahead. The map indexer
                                        // requires the enemyID to be present.
                                        if (ability.stopAndSpawn)
                                        {
                                            // Each field is written only when it differs from the
                                            // configured value. Example: a keepDistance zeroed in
                                            // the idle phase while the hero was not ahead is set
                                            // back to the enemy's configured distance after the
                                            // shot.
                                            if (seekTarget.keepDistanceBehavior != enemyAbilityInfoHashMap[(int)unitStat.enemyID].keepDistanceBehavior)
                                            {
                                                seekTarget.keepDistanceBehavior = enemyAbilityInfoHashMap[(int)unitStat.enemyID].keepDistanceBehavior;
                                            }

                                            if (seekTarget.keepDistance != enemyAbilityInfoHashMap[(int)unitStat.enemyID].keepDistance)
                                            {
                                                seekTarget.keepDistance = enemyAbilityInfoHashMap[(int)unitStat.enemyID].keepDistance;
                                            }
                                        }
                                    }
                                    #endregion

                                    #region Priority Projectiles 
                                    else if (a.spawnInfo.spawnMode == AbilitySpawnMode.Priority)
                                    {
                                        // Priority spawns are placed around the hero rather than
                                        // the unit, with a random yaw and up to ±jitterRadius
                                        // offset on x and z.
                                        Entity ent = ecb.Instantiate(unfilteredChunkIndex, a.entity);
                                        // The angle and both jitter values are drawn in order from
                                        // this one generator.
                                        Random rTemp = VectorKit.GetRandom(entity, translations[k].Value);
                                        float angle = rTemp.NextFloat(0f, math.TAU);
                                        float jitter = a.spawnInfo.jitterRadius;

                                        // The template component is only written when the item
                                        // sets a positive damage. Otherwise the prefab's own
                                        // values stay. The damage written is the unit's projectile
                                        // damage, not the item value.
                                        if (a.spawnInfo.projectileDamage > 0f)
                                        {
                                            // eTemp is a copy. Only its damage changes before it
                                            // replaces the spawned entity's component.
                                            var eTemp = projectileHashMap[(int)ability.spawnID];
                                            eTemp.damage = unitStat.damageProjectile;
                                            ecb.SetComponent(unfilteredChunkIndex, ent, eTemp);
                                        }

                                        // Example: heroPos (4, 0, 4) with jitterRadius 1 gives a
                                        // point between (3, 0, 3) and (5, 0, 5).
                                        float3 pos = heroPos;
                                        pos += new float3(
                                            rTemp.NextFloat(-jitter, jitter),
                                            0f,
                                            rTemp.NextFloat(-jitter, jitter)
                                        );

                                        // With an indicator, the spawn lands exactly on the
                                        // indicated position, flattened to ground height 0.
                                        if (a.spawnInfo.hasIndicator)
                                        {
                                            // In this case the jitter rolled above is discarded.
                                            pos = ability.indicatedSpawnPos;
                                            pos.y = 0f;
                                        }

                                        // The random yaw lies in [0, 2π) around the vertical axis.
                                        // The same rotation goes into Rotation and LocalToWorld,
                                        // so the two agree.
                                        quaternion rot = quaternion.RotateY(angle);

                                        ecb.SetComponent(unfilteredChunkIndex, ent, new Translation { Value = pos });
                                        ecb.SetComponent(unfilteredChunkIndex, ent, new Rotation { Value = rot });
                                        ecb.SetComponent(unfilteredChunkIndex, ent, new LocalToWorld { Value = new float4x4(rot, pos) });
                                    }
                                    #endregion

                                    #region Unit Spawn
                                    else if (a.spawnInfo.spawnMode == AbilitySpawnMode.Unit)
                                    {
                                        // Unit spawns start at the unit. When facing is followed,
                                        // the spawn point is the local offset plus
                                        // scaleForwardDistance ahead.
                                        float4x4 unitTransformMatrix = new float4x4(new float3x3(rotations[k].Value), translations[k].Value);
                                        // Without followUnitForwardDirection, the request uses the
                                        // unit's own position and ignores spawnOffset and
                                        // scaleForwardDistance.
                                        float3 pos = translations[k].Value;

                                        if (a.spawnInfo.followUnitForwardDirection)
                                        {
                                            // Example: a unit at (5, 0, 0) with identity rotation,
                                            // spawnOffset (0, 0, 1) and scaleForwardDistance 2
                                            // gives (5, 0, 3).
                                            pos = math.transform(unitTransformMatrix, a.spawnInfo.spawnOffset + new float3(0, 0, a.spawnInfo.scaleForwardDistance));
                                        }

                                        // The unit's parameters.y travels in the second slot of
                                        // the command's value vector.
                                        var extend = unitStat.parameters.y;

                                        // The actual spawn happens in another system. NextInt is
                                        // given y + 1, so unitAmount (1, 3) spawns 1 to 3 units.
                                        // The value vector packs abilityParameter x, the unit's
                                        // parameters.y, then abilityParameter y and z.
                                        commandQueue.Enqueue(new AbilityCommand
                                        {
                                            commandType = AbilityCommand.AbilityCommandID.SpawnUnit,
                                            entityID = (int)a.spawnInfo.unitID,
                                            amount = VectorKit.GetRandom(entity, translation.Value).NextInt(a.spawnInfo.unitAmount.x, (a.spawnInfo.unitAmount.y + 1)),
                                            position = pos,
                                            isRotationLock = a.spawnInfo.inheritDirection,
                                            hasIndicator = a.spawnInfo.hasIndicator,
                                            rotation = rotations[k].Value,
                                            duration = a.spawnInfo.projectileDelay,
                                            value = new float4(ability.abilityParameter.x, extend, ability.abilityParameter.y, ability.abilityParameter.z)
                                        });

                                        // Only a cooldown-driven one-time unit spawn with an
                                        // indicator item draws an indicator here, after the spawn
                                        // request has been queued.
                                        if (ability.actionID == AbilityActionID.SpawnEntityOneTimeByCooldown
                                            && a.spawnInfo.hasIndicator)
                                        {
                                            UnitAbilitySystem.SpawnIndicators(
                                                unfilteredChunkIndex,
                                                entity,
                                                in itemHashMap,
                                                ref ability,
                                                ref frameControl,
                                                ecb,
                                                heroPos,
                                                translation.Value,
                                                rotation.Value,
                                                in projectileHashMap
                                            );
                                        }
                                    }
                                    #endregion

                                    #region Combo Attack
                                    else if (a.spawnInfo.spawnMode == AbilitySpawnMode.ComboAttack
                                        && ability.isComboAttacking)
                                    {
                                        // Combo attacks are keyed by spawnID. If the map has no
                                        // entry, this activation spawns nothing and leaves the
                                        // combo flags as they are.
                                        int _hash = (int)ability.spawnID;

                                        // Set when the combo should end with this activation.
                                        bool finished = false;
                                        if (comboAttackInfoHashMap.ContainsKey(_hash))
                                        {
                                            Entity _ent = Entity.Null;

                                            // A ref into the blob reads the combo definition
                                            // without copying it.
                                            ref ComboAttackInfo cInfo = ref comboAttackInfoHashMap[_hash].Value;

                                            int index = 0;
                                            float arc = 0f;
                                            // Linear search over the steps. Example: steps at
                                            // frames 10, 20 and 30 with targetFrame 20 match step
                                            // 1.
                                            for (int i = 0; i < cInfo.count; i++)
                                            {
                                                AttackInfo info = cInfo.comboAttackProjectileInfo[i];

                                                // The step whose frame equals the current
                                                // targetFrame is fired. Only the first match is
                                                // used.
                                                if (info.frame == ability.targetFrame)
                                                {
                                                    // The step's prefab is taken from the blob instead
                                                    // of from the item entry.
                                                    _ent = info.entity;
                                                    ability.comboAttacked = false;

                                                    // The last step of a multi-step combo ends the
                                                    // combo. Any other match, including the only step of
                                                    // a one-step combo, keeps the ability operating so
                                                    // later steps can fire.
                                                    if (i == cInfo.count - 1
                                                        && cInfo.count > 1f)
                                                    {
                                                        finished = true;
                                                    }
                                                    else
                                                    {
                                                        // Setting isOperating keeps the unit with the action
                                                        // handler after this activation instead of returning
                                                        // it to the idle phase.
                                                        ability.isOperating = true;
                                                    }

                                                    // Each step reseeds with seed + i, so consecutive
                                                    // steps roll independent amounts. Non-scattered
                                                    // steps keep the single instance from above.
                                                    r = VectorKit.GetRandom(entity, seed + i, translation.Value);
                                                    // Example: amountInArc (2, 4) gives 2 or 3
                                                    // projectiles for a scattered step.
                                                    amount = r.NextInt(a.spawnInfo.amountInArc.x, a.spawnInfo.amountInArc.y);

                                                    if (a.spawnInfo.projectileSpawnMode == ProjectileAbilitySpawnMode.Scattered)
                                                    {
                                                        max = amount;
                                                    }

                                                    // The scatter arc widens with each step. For
                                                    // amountInArc (3, 5), step 2 adds 5 × 2 × 2 = 20
                                                    // degrees to the item arc.
                                                    arc = math.max(a.spawnInfo.amountInArc.x, a.spawnInfo.amountInArc.y) * i * 2f;
                                                    // index remembers the matched step, so the spawn
                                                    // loop can read that step's projectile template.
                                                    index = i;
                                                    break;
                                                }
                                            }

                                            // Entity.Null here means that no step matched
                                            // targetFrame in this activation.
                                            if (_ent != Entity.Null)
                                            {
                                                for (int i = 0; i < max; i++)
                                                {
                                                    // These commands are queued once per spawned
                                                    // instance and again when the combo finishes, so
                                                    // receivers may get duplicates in one frame.
                                                    if (ability.abilityParameter.x > 0f
                                                        && seekTarget.speed != seekTarget.defaultSpeed)
                                                    {
                                                        commandQueue.Enqueue(new AbilityCommand
                                                        {
                                                            commandType = AbilityCommand.AbilityCommandID.EnemyTargetTagChange,
                                                            entity = entity,
                                                            entityID = (int)unitMove.enemyID
                                                        });
                                                    }
                                                    // DisplayDisappear is requested whenever
                                                    // abilityParameter.y is positive, regardless of the
                                                    // unit's speed.
                                                    if (ability.abilityParameter.y > 0f)
                                                    {
                                                        commandQueue.Enqueue(new AbilityCommand
                                                        {
                                                            commandType = AbilityCommand.AbilityCommandID.DisplayDisappear,
                                                            entity = entity,
                                                            entityID = (int)unitMove.enemyID
                                                        });
                                                    }
                                                    // On the last step the combo finishes after its
                                                    // final instance, or at once if the animator has
                                                    // already left to Exit.
                                                    if (index == cInfo.count - 1)
                                                    {
                                                        if (i == max - 1
                                                            || animator.currentState == AnimStateID.Exit)
                                                        {
                                                            finished = true;
                                                        }
                                                    }

                                                    // Each instance is created from the step's prefab.
                                                    Entity ent = ecb.Instantiate(unfilteredChunkIndex, _ent);
                                                    // Same origin rule as the normal branch: spawnOffset
                                                    // in unit space, then a push toward the hero or
                                                    // along the facing when scaleForwardDistance is
                                                    // non-zero.
                                                    float3 origin = math.transform(new float4x4(new float3x3(rotations[k].Value), translations[k].Value), a.spawnInfo.spawnOffset);

                                                    if (a.spawnInfo.scaleForwardDistance != 0f)
                                                    {
                                                        if (!a.spawnInfo.followUnitForwardDirection)
                                                        {
                                                            origin += math.normalize(heroPos - origin) * a.spawnInfo.scaleForwardDistance;
                                                        }
                                                        else
                                                        {
                                                            origin += math.mul(rotation.Value, math.forward()) * a.spawnInfo.scaleForwardDistance;
                                                        }
                                                    }

                                                    ecb.SetComponent(unfilteredChunkIndex, ent, new Translation { Value = origin });

                                                    if (a.spawnInfo.inheritDirection)
                                                    {
                                                        ecb.SetComponent(unfilteredChunkIndex, ent, new Rotation { Value = rotation.Value });
                                                    }

                                                    ecb.SetComponent(unfilteredChunkIndex, ent, new LocalToWorld { Value = new float4x4(new float3x3(rotation.Value), origin) });

                                                    #region Projectile Part
                                                    // Each step uses its own projectile template from
                                                    // the combo blob, not the shared projectile map.
                                                    EnemyProjectileComponent e = cInfo.comboAttackProjectileInfo[index].enemyProjectileComponent;

                                                    // Combo damage uses only the base or override value.
                                                    // The additional-spawn scaling, the damage move for
                                                    // arcing projectiles, the indicator aim and the
                                                    // curve step of the normal branch are not applied
                                                    // here.
                                                    float damage = unitStat.damageProjectile;

                                                    if (a.spawnInfo.isDamageOveride && a.spawnInfo.projectileDamage > 0f)
                                                    {
                                                        damage = a.spawnInfo.projectileDamage * unitStat.damageMod;
                                                    }

                                                    e.damage = damage;

                                                    e.delay = a.spawnInfo.projectileDelay;

                                                    // Aimed at the hero's position at spawn time. With
                                                    // followUnitForwardDirection it is replaced below by
                                                    // the unit's facing.
                                                    var dir = heroPos - origin;

                                                    #region On Height
                                                    if (!e.checkHeight)
                                                    {
                                                        dir.y = 0f;
                                                    }
                                                    #endregion

                                                    #region Homing
                                                    if (e.homing
                                                        && e.homingParameter.y > 0f
                                                        && e.homingParameter.z > 0f)
                                                    {
                                                        e.delayHoming = math.lerp(e.homingParameter.y, e.homingParameter.z, (i + 1f) / max);
                                                    }
                                                    #endregion

                                                    dir = math.normalize(dir);

                                                    #region Aiming
                                                    if (a.spawnInfo.followUnitForwardDirection)
                                                    {
                                                        dir = math.mul(
                                                            rotation.Value,
                                                            math.forward()
                                                        );
                                                    }
                                                    #endregion

                                                    #region Scatter
                                                    // Unlike the normal branch, scatter here runs even
                                                    // for a single instance and spreads over max instead
                                                    // of amount.
                                                    if (a.spawnInfo.projectileSpawnMode == ProjectileAbilitySpawnMode.Scattered)
                                                    {
                                                        // The step's extra arc is added to the item arc
                                                        // before conversion. Example: an item arc of 30 and
                                                        // a step arc of 20 spread the instances over 50
                                                        // degrees.
                                                        dir = VectorKit.SpreadedDirectionInArc(
                                                            dir,
                                                            math.radians(a.spawnInfo.arc + arc),
                                                            i,
                                                            max
                                                        );

                                                        ecb.SetComponent(
                                                            unfilteredChunkIndex,
                                                            ent,
                                                            new Rotation
                                                            {
                                                                Value = quaternion.LookRotation(
                                                                    dir,
                                                                    math.up()
                                                                )
                                                            }
                                                        );
                                                    }
                                                    #endregion

                                                    #region Melee
                                                    if (a.spawnInfo.projectileSpawnMode == ProjectileAbilitySpawnMode.Melee)
                                                    {
                                                        e.radius = a.spawnInfo.meleeAttackRange;

                                                        if (e.RadiusOverTime)
                                                        {
                                                            e.radiusParameter = new float4(a.spawnInfo.meleeAttackRange, 0f, .2f, 0f);
                                                        }
                                                    }
                                                    #endregion

                                                    e.direction = dir;

                                                    // Projectiles that stay synced with their host are
                                                    // given this unit as host.
                                                    if (e.isSyncWithHost)
                                                    {
                                                        // Templates without host sync keep whatever
                                                        // hostEntity the blob stored.
                                                        e.hostEntity = entity;
                                                    }

                                                    ecb.SetComponent(unfilteredChunkIndex, ent, e);


                                                    if (a.spawnInfo.randomizeGameTimeFirstFrame)
                                                    {
                                                        ecb.SetComponent(
                                                            unfilteredChunkIndex,
                                                            ent,
                                                            new GameTimeFirstFrame
                                                            {
                                                                Value = VectorKit.GetRandom(ent, origin)
                                                                    .NextFloat(0f, 360f)
                                                            }
                                                        );
                                                    }
                                                    #endregion
                                                }
                                            }
                                            else
                                            {
                                                // No step matches the current frame, so the combo is
                                                // closed rather than left hanging.
                                                finished = true;
                                            }

                                            // Finishing clears every combo and phase flag. The
                                            // next activation then starts again from the idle
                                            // checks.
                                            if (finished)
                                            {
                                                // The same conditions as inside the spawn loop
                                                // decide whether the target-tag and disappear
                                                // requests are queued again on finishing.
                                                if (ability.abilityParameter.x > 0f
                                                    && seekTarget.speed != seekTarget.defaultSpeed)
                                                {
                                                    commandQueue.Enqueue(new AbilityCommand
                                                    {
                                                        commandType = AbilityCommand.AbilityCommandID.EnemyTargetTagChange,
                                                        entity = entity,
                                                        entityID = (int)unitMove.enemyID
                                                    });
                                                }
                                                if (ability.abilityParameter.y > 0f)
                                                {
                                                    commandQueue.Enqueue(new AbilityCommand
                                                    {
                                                        commandType = AbilityCommand.AbilityCommandID.DisplayDisappear,
                                                        entity = entity,
                                                        entityID = (int)unitMove.enemyID
                                                    });
                                                }

                                                // All four flags are cleared together, so the next
                                                // frame starts from the idle phase with no combo in
                                                // progress.
                                                ability.isComboAttacking = false;
                                                ability.comboAttacked = false;
                                                ability.isActivating = false;
                                                ability.isOperating = false;
                                            }
                                        }
                                    }
                                    #endregion
                                }
                            }

                            #region Perform Ability
                            else if (ability.abilityType == UnitAbilityType.PerformAction)
                            {
                                #region Respawn
                                // Respawn revives the unit in place: invulnerable, stationary and
                                // locked in rotation, with the animation moved to track 1. The
                                // revive itself is requested from another system. Operating keeps
                                // it in the action handler until that handler releases it.
                                if (ability.actionID == AbilityActionID.Respawn)
                                {
                                    // die is cleared and keepAlive set, so the unit is not removed
                                    // as dead while it revives. Invulnerability, standing still
                                    // and locked rotation are set at the same time.
                                    unitMove.die = false;
                                    unitMove.keepAlive = true;
                                    unitMove.invulnerable = true;
                                    unitMove.isStationary = true;
                                    unitMove.lockRotation = true;

                                    // Both the current and the target track are set to 1, and the
                                    // display frame is synced to track 1 at once rather than on a
                                    // later frame.
                                    frameControl.currentTrackId = 1;
                                    frameControl.targetTrack = 1;
                                    frameControl.wrapToBeginning = true;

                                    UnitAbilitySystem.SyncDisplayFrame(ref frameControl, ref displayFrame, 1);

                                    // EnemyRevive carries only the entity.
                                    commandQueue.Enqueue(new AbilityCommand
                                    {
                                        commandType = AbilityCommand.AbilityCommandID.EnemyRevive,
                                        entity = entity
                                    });

                                    // isOperating routes the entity to ActionAbilityHandler from
                                    // the next frame on.
                                    ability.isOperating = true;
                                }
                                #endregion

                                #region Hound Charge
                                else if (ability.actionID == AbilityActionID.HoundCharge)
                                {
                                    // The charge waits in the activating state until the animator
                                    // reaches the wind-up state. Only then does the charge start.
                                    if (ability.additionalTargetAnimStateID != AnimStateID.Nil
                                        && animator.currentState != ability.additionalTargetAnimStateID)
                                    {
                                        // Re-arming isActivating sends the entity through the
                                        // activating checks again next frame. When they pass, the
                                        // commit block runs once more and reaches this test again.
                                        ability.isActivating = true;
                                    }
                                    else
                                    {
                                        ability.isOperating = true;
                                        // The charge runs for abilityDuration in the direction the
                                        // unit faces, flattened to the ground plane and fixed for
                                        // the whole charge. abilityParameter is passed whole to
                                        // the speed change.
                                        ability.timer = ability.abilityDuration;
                                        unitMove.isStationary = false;
                                        unitMove.charging = true;
                                        unitMove.chargingNoise = true;
                                        unitMove.vectorFieldClamping = true;
                                        unitMove.lockRotation = true;
                                        // chargeDirection is set before the trail is spawned,
                                        // because SpawnChargeTypeTrail receives it as an argument.
                                        unitMove.chargeDirection = math.rotate(rotation.Value, math.forward()).toPinnedY();
                                        // The hit interval modifier is set to the charge duration.
                                        unitMove.nextHitIntervalMod = ability.abilityDuration;

                                        // The trail is optional. A nil spawnID charges without
                                        // one.
                                        if (ability.spawnID != AbilitySpawnID.Entity_nil)
                                        {
                                            // The trail item is looked up by spawnID and placed
                                            // from the unit's position and rotation along the
                                            // charge direction.
                                            UnitAbilitySystem.SpawnChargeTypeTrail(
                                                entity,
                                                unfilteredChunkIndex,
                                                in itemHashMap,
                                                ref ability,
                                                ecb,
                                                heroPos,
                                                translations[k].Value,
                                                rotations[k].Value,
                                                unitMove.chargeDirection,
                                                in projectileHashMap,
                                                in commandQueue,
                                                (int)ability.spawnID
                                            );
                                        }

                                        commandQueue.Enqueue(new AbilityCommand
                                        {
                                            commandType = AbilityCommand.AbilityCommandID.EnemyMoveSpeedChange,
                                            entity = entity,
                                            value = ability.abilityParameter
                                        });
                                    }
                                }
                                #endregion

                                #region Ground Slam
                                else if (ability.actionID == AbilityActionID.GroundSlamJump)
                                {
                                    // Ground slam, jump and suicide actions need ChargeComponent.
                                    // On an archetype without it they do nothing, and the flags
                                    // set above stay as they are.
                                    if (batchInChunk.Has(chargeTypeHandle))
                                    {
                                        var chunkChargeComponents = batchInChunk.GetNativeArray(chargeTypeHandle);
                                        var chunkChargeComponent
                                            = NativeArrayUnsafeUtility.GetUnsafePtr(chunkChargeComponents);
                                        ref var charge
                                            = ref UnsafeUtility.ArrayElementAsRef<ChargeComponent>(chunkChargeComponent, k);

                                        // The handler receives the charge component, the frame
                                        // controller, the level bounds and the hero's facing, and
                                        // it sets up the slam itself.
                                        UnitAbilitySystem.GroundSlamAbilityActionHandler(
                                            unfilteredChunkIndex,
                                            entity,
                                            ref ability,
                                            ref unitMove,
                                            ref charge,
                                            ref frameControl,
                                            ref commandQueue,
                                            in itemHashMap,
                                            in projectileHashMap,
                                            ecb,
                                            levelLayoutRect,
                                            heroPos,
                                            heroForward,
                                            translations[k].Value,
                                            rotations[k].Value
                                        );
                                    }
                                }
                                #endregion

                                #region Jump Attack
                                else if (ability.actionID == AbilityActionID.JumpAttack)
                                {
                                    if (batchInChunk.Has(chargeTypeHandle))
                                    {
                                        var chunkChargeComponents = batchInChunk.GetNativeArray(chargeTypeHandle);
                                        var chunkChargeComponent
                                            = NativeArrayUnsafeUtility.GetUnsafePtr(chunkChargeComponents);
                                        ref var charge
                                            = ref UnsafeUtility.ArrayElementAsRef<ChargeComponent>(chunkChargeComponent, k);

                                        // The jump attack handler receives the charge component
                                        // and the unit's transform. Unlike the ground slam
                                        // handler, it is not given the ecb, the item maps or the
                                        // level bounds.
                                        UnitAbilitySystem.JumpAttackAbilityActionHandler(
                                            k,
                                            entity,
                                            ref ability,
                                            ref unitMove,
                                            ref charge,
                                            ref commandQueue,
                                            heroPos,
                                            translations[k].Value,
                                            rotations[k].Value
                                        );
                                    }
                                }
                                #endregion

                                #region Suicide Attack
                                else if (ability.actionID == AbilityActionID.SuicideCharge)
                                {
                                    if (batchInChunk.Has(chargeTypeHandle))
                                    {
                                        // Like the hound charge, the suicide charge waits for the
                                        // additional anim state before starting.
                                        if (ability.additionalTargetAnimStateID != AnimStateID.Nil
                                            && animator.currentState != ability.additionalTargetAnimStateID)
                                        {
                                            // On a waiting frame neither the suicide handler nor
                                            // the trail runs.
                                            ability.isActivating = true;
                                        }
                                        else
                                        {
                                            var chunkChargeComponents = batchInChunk.GetNativeArray(chargeTypeHandle);
                                            var chunkChargeComponent
                                                = NativeArrayUnsafeUtility.GetUnsafePtr(chunkChargeComponents);
                                            ref var charge
                                                = ref UnsafeUtility.ArrayElementAsRef<ChargeComponent>(chunkChargeComponent, k);

                                            // The trail below is given charge.chargeDirection as
                                            // it stands after this handler returns.
                                            UnitAbilitySystem.SuicideAttackAbilityActionHandler(
                                                k,
                                                entity,
                                                ref ability,
                                                ref unitMove,
                                                ref charge,
                                                ref commandQueue,
                                                heroPos,
                                                translations[k].Value,
                                                rotations[k].Value
                                            );

                                            // Here the trail uses additionalSpawnID, because
                                            // spawnID serves as the indicator item.
                                            if (ability.additionalSpawnID != AbilitySpawnID.Entity_nil)
                                            {
                                                UnitAbilitySystem.SpawnChargeTypeTrail(
                                                    entity,
                                                    unfilteredChunkIndex,
                                                    in itemHashMap,
                                                    ref ability,
                                                    ecb,
                                                    heroPos,
                                                    translations[k].Value,
                                                    rotations[k].Value,
                                                    charge.chargeDirection,
                                                    in projectileHashMap,
                                                    in commandQueue,
                                                    (int)ability.additionalSpawnID
                                                );
                                            }
                                        }
                                    }
                                }
                                #endregion

                                #region Spring Attack
                                else if (ability.actionID == AbilityActionID.Spring)
                                {
                                    // Spring also needs ChargeComponent. Without it, none of the
                                    // flags below are set.
                                    if (batchInChunk.Has(chargeTypeHandle))
                                    {
                                        var chunkChargeComponents = batchInChunk.GetNativeArray(chargeTypeHandle);
                                        var chunkChargeComponent
                                            = NativeArrayUnsafeUtility.GetUnsafePtr(chunkChargeComponents);
                                        ref var charge
                                            = ref UnsafeUtility.ArrayElementAsRef<ChargeComponent>(chunkChargeComponent, k);

                                        // Spring starts operating at once, with no wait for an
                                        // additional anim state.
                                        ability.isOperating = true;
                                        ability.isActivating = false;
                                        unitMove.isStationary = false;

                                        unitMove.charging = true;
                                        unitMove.chargeSystem = true;
                                        unitMove.vectorFieldClamping = true;
                                        unitMove.lockRotation = true;

                                        // The spring starts from the unit's current position along
                                        // its facing. Its speed is abilityParameter.x scaled by
                                        // the level speed modifier.
                                        charge.chargePattern = UnitChargePattern.SpringAttack;
                                        charge.chargeBehaviour = UnitChargeBehaviour.StartCharge;
                                        // chargeTarget is the unit's starting position.
                                        // chargeDirection is its full facing and is not flattened
                                        // onto the ground plane as in the hound charge.
                                        charge.chargeTarget = translations[k].Value;
                                        charge.chargeDirection = math.mul(rotations[k].Value, math.forward());

                                        // Example: abilityParameter.x 8 and levelSpeedMod 1.25
                                        // request speed 10.
                                        commandQueue.Enqueue(new AbilityCommand
                                        {
                                            commandType = AbilityCommand.AbilityCommandID.EnemyMoveSpeedChange,
                                            entity = entity,
                                            value = new float4(
                                                ability.abilityParameter.x * unitMove.levelSpeedMod,
                                                0f,
                                                0f,
                                                0f
                                            )
                                        });
                                    }
                                }
                                #endregion

                                #region Pull
                                else if (ability.actionID == AbilityActionID.Pull)
                                {
                                    // Pull also needs ChargeComponent. Without it, nothing below
                                    // runs.
                                    if (batchInChunk.Has(chargeTypeHandle))
                                    {
                                        var chunkChargeComponents = batchInChunk.GetNativeArray(chargeTypeHandle);
                                        var chunkChargeComponent
                                            = NativeArrayUnsafeUtility.GetUnsafePtr(chunkChargeComponents);
                                        ref var charge
                                            = ref UnsafeUtility.ArrayElementAsRef<ChargeComponent>(chunkChargeComponent, k);

                                        // Range is checked again at commit time because the hero
                                        // may have moved since the idle check. Out of range, the
                                        // pull does nothing and isActivating has already been
                                        // cleared.
                                        if (UnitAbilitySystem.CheckInRangeCanPerformAttack(
                                            heroPos,
                                            translations[k].Value,
                                            rotations[k].Value,
                                            40f,
                                            ability.withinRadius
                                        ))
                                        {
                                            // seekFrame starts a frame seek, and the pull pattern
                                            // is stored on the charge component for the operating
                                            // phase.
                                            ability.isOperating = true;
                                            frameControl.seekFrame = true;
                                            charge.chargePattern = UnitChargePattern.PullAttack;
                                        }
                                    }
                                }
                                #endregion
                            }
                            #endregion
                        }
                    }
                    else
                    {
                        // State-driven frame abilities count their cooldown down every idle frame,
                        // before any gate below can skip the entity.
                        if (ability.activationType == UnitAbilityActivationType.AnimStateBased
                            && ability.activationCondition == UnitAbilityActivationCondition.FrameReady)
                        {
                            // Example: timer 0.5 with deltaTime 0.1 leaves 0.4. Once the timer
                            // falls below 0, the next skill roll in this phase is allowed.
                            ability.timer -= deltaTime;
                        }

                        // After the first activation, a non-state-driven unit resumes moving once
                        // it is back on track 0.
                        if (unitMove.isStationary
                            && ability.activationCount > 0
                            && frameControl.currentTrackId == 0
                            && ability.activationType != UnitAbilityActivationType.AnimStateBased)
                        {
                            // Example: after an attack on track 2 the unit stays stationary until
                            // the controller reports track 0, and it moves again on that frame.
                            unitMove.isStationary = false;
                        }

                        // Knockback resistance granted for an attack is released once the unit is
                        // back on track 0 and its animator has reached Exit.
                        if (unitMove.isKnockbackResist
                            && ability.activationCount > 0
                            && frameControl.currentTrackId == 0
                            && animator.currentState == AnimStateID.Exit)
                        {
                            // Both conditions read the controller's current track, so a pending
                            // request for track 0 is not enough.
                            unitMove.isKnockbackResist = false;
                        }

                        // The gates below must stay in this order. The early checks run before any
                        // timer or flag changes for this frame.
                        if (isHeroDead
                            || unitMove.age < ability.validAfter) continue;

                        // A perform-action ability with no action has nothing to run, so the idle
                        // checks stop here.
                        if (ability.abilityType == UnitAbilityType.PerformAction
                            && ability.actionID == AbilityActionID.Nil)
                        {
                            continue;
                        }

                        // One-time abilities fire at most once per unit.
                        if (ability.activationType == UnitAbilityActivationType.OneTime
                            && ability.activationCount > 0) continue;

                        // The cooldown decrement for one-time abilities happens only here, and
                        // skips the rest of the frame while it runs.
                        if (ability.activationType == UnitAbilityActivationType.OneTime
                            && ability.timer > 0f)
                        {
                            // Example: timer 1.0 with deltaTime 0.25 reaches 0 after four idle
                            // frames, and the check passes on the fifth.
                            ability.timer -= deltaTime;
                            continue;
                        }
                        else if (ability.activationType == UnitAbilityActivationType.StateBased
                            && frameControl.currentTrackId != 0) continue;

                        // keepAlive holds a living unit so that its death can be intercepted. When
                        // die arrives while the hold is set, the death ability starts activating
                        // next frame instead of the unit simply dying.
                        if (ability.activationCondition == UnitAbilityActivationCondition.UponDeath
                            || ability.autoActivateOnDeath)
                        {
                            // The hold is set on the first idle frame that reaches this point
                            // while the unit is alive and not already held.
                            if (!unitMove.keepAlive
                                && !unitMove.die)
                            {
                                unitMove.keepAlive = true;
                            }

                            if (unitMove.die
                                && unitMove.keepAlive)
                            {
                                ability.isActivating = true;
                                continue;
                            }
                        }

                        #region Misc
                        // Acceleration ramps the move speed from defaultSpeed up to a maximum
                        // while the unit is in Exit and not charging. For example, with
                        // defaultSpeed 3, abilityParameter.x 6, levelSpeedMod 1, abilityDuration 2
                        // and timer 1: reachTime 0.5 gives speed 4.5. When x does not exceed
                        // defaultSpeed, the maximum is twice defaultSpeed.
                        if (ability.isAccelerateOverTime
                            && animator.currentState == AnimStateID.Exit
                            && !unitMove.charging)
                        {
                            // Acceleration needs a target speed or a duration, plus a state to
                            // switch to once it is at full speed.
                            if ((ability.abilityParameter.x <= 0f
                                && ability.abilityDuration <= 0f)
                                || ability.additionalTargetAnimStateID == AnimStateID.Nil)
                            {
                                // continue leaves the timer, speed and flags untouched for an
                                // accelerating ability that lacks these settings.
                                continue;
                            }

                            // Recording the current state, Exit, as the source lets the
                            // state-driven check further down pass while the unit accelerates.
                            ability.sourceAnimStateID = animator.currentState;
                            // Once full speed is reached, the unit switches to its charging state
                            // and the cooldown restarts.
                            if (seekTarget.speed >= ability.abilityParameter.x)
                            {
                                // Switching the source to ExitToCharging means the state-driven
                                // check below passes only once the animator is in that state.
                                ability.timer = ability.cooldownTime;
                                ability.sourceAnimStateID = AnimStateID.ExitToCharging;
                                animator.triggerState = ability.additionalTargetAnimStateID;
                                animator.isTriggering = true;
                                continue;
                            }
                            else if (seekTarget.speed == seekTarget.defaultSpeed)
                            {
                                // At default speed the ramp is restarted from the full duration.
                                ability.timer = ability.abilityDuration;
                                // Example: abilityDuration 2 and deltaTime 0.02 give timer 1.98,
                                // so reachTime starts at 0.01. Within the acceleration block, only
                                // this reset lowers the timer.
                                ability.timer -= deltaTime;
                            }

                            // Example: defaultSpeed 3 with abilityParameter.x 2 gives a maximum of
                            // 6, and levelSpeedMod plays no part because x does not exceed
                            // defaultSpeed.
                            float maxSpeed
                                = ability.abilityParameter.x > seekTarget.defaultSpeed
                                ? ability.abilityParameter.x * unitMove.levelSpeedMod
                                : seekTarget.defaultSpeed * 2f;
                            float reachTime = 1f - (ability.timer / ability.abilityDuration);
                            reachTime = math.clamp(reachTime, 0f, 1f);
                            float speed = math.lerp(seekTarget.defaultSpeed, maxSpeed, reachTime);

                            // A speed request is queued on every frame that reaches this point,
                            // even when the speed is unchanged.
                            commandQueue.Enqueue(new AbilityCommand
                            {
                                commandType = AbilityCommand.AbilityCommandID.EnemyMoveSpeedChange,
                                entity = entity,
                                value = new float4(
                                    speed,
                                    0f, 0f, 0f
                                )
                            });

                            // Unless told otherwise, accelerating units skip normal activation
                            // while they speed up.
                            if (!ability.activateWhileAccelerate)
                            {
                                continue;
                            }
                        }

                        // State-driven abilities are only considered while the animator is in
                        // their source state. Other types are always considered.
                        if (ability.activationType != UnitAbilityActivationType.AnimStateBased
                                || animator.currentState == ability.sourceAnimStateID)
                        {
                            // The elite handler receives nearly all of the unit's state by ref,
                            // along with the ecb and the command queue, and it runs before the
                            // regular activation checks.
                            if (ability.hasEliteMovement
                                && unitMove.isElite)
                            {
                                // An elite flag without an EliteMovementComponent is cleared for
                                // good, so this check does not repeat every frame.
                                if (!batchInChunk.Has(eliteMoveTypeHandle))
                                {
                                    ability.hasEliteMovement = false;
                                    continue;
                                }

                                var chunkEliteMovementComponents = batchInChunk.GetNativeArray(eliteMoveTypeHandle);
                                void* chunkEliteMovementComponent
                                    = NativeArrayUnsafeUtility.GetUnsafePtr(chunkEliteMovementComponents);
                                ref var eliteMove
                                    = ref UnsafeUtility.ArrayElementAsRef<EliteMovementComponent>(chunkEliteMovementComponent, k);

                                UnitEliteMovementSystem.EliteAbilityActivationConditionHandler(
                                    entity,
                                    unfilteredChunkIndex,
                                    ecb,
                                    ref eliteMove,
                                    ref ability,
                                    ref animator,
                                    ref animationDataComponent,
                                    ref displayFrame,
                                    ref seekTarget,
                                    ref unitMove,
                                    unitStat,
                                    ref translation,
                                    ref rotation,
                                    deltaTime,
                                    heroPos,
                                    heroForward,
                                    commandQueue,
                                    ref itemHashMap
                                );

                                // The elite handler owns the unit unless it has handed back a
                                // spawn state.
                                if (unitMove.eliteMoveSystem
                                    || eliteMove.abilityBehaviour
                                    != UnitAbilityMoveBehaviour.SpawnEntityState) continue;
                            }

                            // FrameReady abilities pass through the radius check and then the
                            // per-action setup below. OutOfSight abilities use the branch at the
                            // end.
                            if (ability.activationCondition == UnitAbilityActivationCondition.FrameReady)
                            {
                                // A combo already in progress is left to the activating and
                                // operating phases.
                                if (ability.hasComboAtk
                                    && ability.isComboAttacking) continue;

                                // Only units within withinRadius of the hero begin activating.
                                if (math.distance(translations[k].Value, heroPos) <= ability.withinRadius)
                                {
                                    // isActivating is set before the type-specific checks. The
                                    // checks below either clear it when they reject the activation
                                    // or continue with it still set, which leaves the activation
                                    // pending.
                                    ability.isActivating = true;

                                    bool useSkill = false;
                                    // The skill roll happens only when the cooldown has run out,
                                    // and that also restarts the cooldown. For example,
                                    // attackSkillChance 0.3 passes on about 30% of rolls. useSkill
                                    // is only consulted on the state-driven path.
                                    if (ability.timer < 0f)
                                    {
                                        // Example: with attackSkillChance 0.3, a roll of 0.25
                                        // passes and a roll of 0.4 fails. A chance of 0 never
                                        // passes and a chance of 1 always does, because the roll
                                        // lies in [0, 1).
                                        float _chance = unitStat.attackSkillChance;
                                        float _rng = VectorKit.GetRandom(entities[k], seed, heroPos).NextFloat(0f, 1f);

                                        if (_chance > _rng)
                                        {
                                            useSkill = true;
                                        }

                                        // The cooldown restarts whether or not the roll passed, so
                                        // a failed roll costs a full cooldown before the next
                                        // attempt.
                                        ability.timer = ability.cooldownTime * VectorKit.GetRandom(entities[k], heroPos).NextFloat(1f - cooldownJitter, 1f + cooldownJitter);
                                    }

                                    if (ability.activationType == UnitAbilityActivationType.AnimStateBased)
                                    {
                                        // The elite spawn state consumes the elite cooldown. The
                                        // ability timer becomes a random value between
                                        // abilityDuration and additionalAbilityDuration when both
                                        // are set.
                                        if (ability.hasEliteMovement
                                            && batchInChunk.Has(eliteMoveTypeHandle))
                                        {
                                            var chunkEliteMovementComponents = batchInChunk.GetNativeArray(eliteMoveTypeHandle);
                                            void* chunkEliteMovementComponent
                                                = NativeArrayUnsafeUtility.GetUnsafePtr(chunkEliteMovementComponents);
                                            ref var elite
                                                = ref UnsafeUtility.ArrayElementAsRef<EliteMovementComponent>(chunkEliteMovementComponent, k);
                                            // A behaviour other than the spawn state ends the
                                            // frame here, with isActivating still set from above.
                                            if (elite.abilityBehaviour != UnitAbilityMoveBehaviour.SpawnEntityState) continue;
                                            elite.abilityBehaviour = UnitAbilityMoveBehaviour.None;
                                            elite.timer = elite.cooldown;

                                            // Example: abilityDuration 2 and
                                            // additionalAbilityDuration 5 give a timer between 2
                                            // and 5 instead of cooldownTime.
                                            ability.timer = ability.cooldownTime;
                                            if (ability.additionalAbilityDuration > 0f
                                                && ability.abilityDuration > 0f)
                                            {
                                                ability.timer = VectorKit.GetRandom(entities[k], seed, heroPos).NextFloat(
                                                    ability.abilityDuration,
                                                    ability.additionalAbilityDuration
                                                );
                                            }

                                            ability.isActivating = true;
                                            animator.triggerState = ability.targetAnimStateID;
                                            animator.isTriggering = true;
                                            continue;
                                        }

                                        // A spring needs the hero positioned for it
                                        // (abilityParameter.w). Otherwise the activation is
                                        // dropped this frame.
                                        if (ability.actionID == AbilityActionID.Spring
                                            && !UnitAbilitySystem.CheckCanAttackSpring(
                                                heroPos,
                                                translations[k].Value,
                                                rotations[k].Value,
                                                ability.abilityParameter.w))
                                        {
                                            ability.isActivating = false;
                                            continue;
                                        }

                                        // Out of range, the pull's activation stays pending with
                                        // isActivating set, whereas the spring above is cancelled.
                                        if (ability.actionID == AbilityActionID.Pull
                                            && !UnitAbilitySystem.CheckInRangeCanPerformAttack(
                                                heroPos,
                                                translations[k].Value,
                                                rotations[k].Value,
                                                40f,
                                                ability.withinRadius
                                        )) continue;

                                        // The first SpeedUp activation changes withinRadius to
                                        // abilityParameter.y, enters charging and raises the
                                        // speed. Later activations, with the radius already equal,
                                        // fall through to the normal attack.
                                        if (ability.actionID == AbilityActionID.SpeedUp)
                                        {
                                            // Example: withinRadius 5 and abilityParameter.y 12.
                                            // The first activation sets the radius to 12 and
                                            // starts charging, and later activations find the
                                            // values equal and carry on below.
                                            if (ability.withinRadius != ability.abilityParameter.y)
                                            {
                                                ability.withinRadius = ability.abilityParameter.y;
                                                ability.sourceAnimStateID = AnimStateID.ExitToCharging;
                                                ability.isActivating = false;
                                                animator.triggerState = ability.additionalTargetAnimStateID;
                                                animator.isTriggering = true;

                                                commandQueue.Enqueue(new AbilityCommand
                                                {
                                                    commandType = AbilityCommand.AbilityCommandID.EnemyMoveSpeedChange,
                                                    entity = entity,
                                                    value = new float4(
                                                        ability.abilityParameter.x * unitMove.levelSpeedMod,
                                                        0f, 0f, 0f
                                                    )
                                                });

                                                // A perform-action SpeedUp with a spawn item becomes
                                                // a spawn ability from here on.
                                                if (ability.abilityType == UnitAbilityType.PerformAction
                                                    && (ability.spawnID != AbilitySpawnID.Entity_nil
                                                    && ability.spawnID != AbilitySpawnID.Entity_nil))
                                                {
                                                    ability.abilityType = UnitAbilityType.SpawnEntity;
                                                }
                                                continue;
                                            }
                                        }

                                        // A failed skill roll, or a cooldown still running,
                                        // cancels the activation for state-driven abilities.
                                        if (!useSkill)
                                        {
                                            // At this point state-driven abilities need both an
                                            // expired cooldown and a passed roll. useSkill stays
                                            // false while the timer is not below 0.
                                            ability.isActivating = false;
                                            continue;
                                        }

                                        // Ground slam, jump attack and suicide charge all require
                                        // the hero ahead within abilityParameter.z and both anim
                                        // states set. They zero knockback force and resist
                                        // knockback during the attack.
                                        if (ability.actionID == AbilityActionID.GroundSlamJump)
                                        {
                                            if (!UnitAbilitySystem.IsHeroForward(
                                                heroPos,
                                                translations[k].Value,
                                                rotations[k].Value,
                                                ability.abilityParameter.z))
                                            {
                                                ability.isActivating = false;
                                                continue;
                                            }

                                            if (ability.targetAnimStateID == AnimStateID.Nil
                                                || ability.additionalTargetAnimStateID == AnimStateID.Nil)
                                            {
                                                ability.isActivating = false;
                                                continue;
                                            }

                                            // Knockback force is zeroed and resistance is set for
                                            // the slam. The idle phase releases the resistance
                                            // once the unit is back on track 0 and in Exit.
                                            unitMove.knockbackForce = 0f;
                                            unitMove.isKnockbackResist = true;

                                            ability.isActivating = true;
                                            // Once the activation counts, PerformAction leads the
                                            // commit block to the ground slam handler.
                                            ability.abilityType = UnitAbilityType.PerformAction;

                                            // Ground slam triggers the target state, while jump
                                            // attack and suicide charge trigger the additional
                                            // state.
                                            animator.triggerState = ability.targetAnimStateID;
                                            animator.isTriggering = true;
                                            continue;
                                        }

                                        if (ability.actionID == AbilityActionID.JumpAttack)
                                        {
                                            if (!UnitAbilitySystem.IsHeroForward(
                                                heroPos,
                                                translations[k].Value,
                                                rotations[k].Value,
                                                ability.abilityParameter.z)
                                             )
                                            {
                                                ability.isActivating = false;
                                                continue;
                                            }

                                            if (ability.targetAnimStateID == AnimStateID.Nil
                                                || ability.additionalTargetAnimStateID == AnimStateID.Nil)
                                            {
                                                ability.isActivating = false;
                                                continue;
                                            }

                                            if (ability.additionalTargetAnimStateID == AnimStateID.Nil) continue;
                                            unitMove.knockbackForce = 0f;
                                            unitMove.isKnockbackResist = true;

                                            ability.isActivating = true;
                                            animator.triggerState = ability.additionalTargetAnimStateID;
                                            animator.isTriggering = true;
                                            continue;
                                        }

                                        if (ability.actionID == AbilityActionID.SuicideCharge)
                                        {
                                            if (!UnitAbilitySystem.IsHeroForward(
                                                heroPos,
                                                translations[k].Value,
                                                rotations[k].Value,
                                                ability.abilityParameter.z)
                                                || ability.targetAnimStateID == AnimStateID.Nil
                                                || ability.additionalTargetAnimStateID == AnimStateID.Nil
                                             )
                                            {
                                                ability.isActivating = false;
                                                continue;
                                            }

                                            if (ability.additionalTargetAnimStateID == AnimStateID.Nil) continue;
                                            unitMove.knockbackForce = 0f;
                                            unitMove.isKnockbackResist = true;

                                            ability.isActivating = true;
                                            animator.triggerState = ability.additionalTargetAnimStateID;
                                            animator.isTriggering = true;

                                            // Without a spawn item, or with an item that has no
                                            // indicator, the charge starts without an indicator.
                                            if (ability.spawnID == AbilitySpawnID.Entity_nil
                                                || !itemHashMap[(int)ability.spawnID].spawnInfo.hasIndicator) continue;

                                            // levelLayoutRect holds the minimum corner in xy and
                                            // the size in zw. For example, (-10, -10, 20, 20)
                                            // bounds the area from -10 to 10.
                                            var levelLayout = new LevelLayoutBound
                                            {
                                                min = levelLayoutRect.xy,
                                                max = levelLayoutRect.xy + levelLayoutRect.zw
                                            };

                                            // dist starts at the full charge length and shrinks
                                            // only when the end point is clamped.
                                            float dist = ability.withinRadius;

                                            var traformMatrix = new float4x4(
                                                new float3x3(rotations[k].Value),
                                                translations[k].Value
                                            );
                                            // The charge end point is withinRadius ahead of the
                                            // unit, clamped into the level bounds. The distance
                                            // shrinks to match when it is clamped.
                                            float3 endPos
                                                = math.transform(
                                                    traformMatrix,
                                                    new float3(
                                                        0, 0, dist
                                                    )
                                                );

                                            // Example: a unit at (8, 0, 0) facing +x, with
                                            // withinRadius 5 and bounds from -10 to 10, gives the
                                            // end point (13, 0, 0). It is clamped to x 10, so dist
                                            // becomes 2 and the midpoint lies at x 9.
                                            if (!levelLayout.Contains(endPos))
                                            {
                                                endPos = levelLayout.Clamp(endPos);
                                                dist = math.distance(translations[k].Value, endPos);
                                            }

                                            // The indicated position is the midpoint of the charge
                                            // path.
                                            ability.indicatedSpawnPos
                                                = math.transform(
                                                    traformMatrix,
                                                    new float3(
                                                        0, 0, dist / 2f
                                                    )
                                                );

                                            // Here the indicator receives the clamped end point
                                            // where the other calls pass heroPos.
                                            UnitAbilitySystem.SpawnIndicators(
                                                unfilteredChunkIndex,
                                                entity,
                                                in itemHashMap,
                                                ref ability,
                                                ref frameControl,
                                                ecb,
                                                endPos,
                                                translations[k].Value,
                                                rotations[k].Value,
                                                in projectileHashMap
                                            );
                                            continue;
                                        }

                                        if (ability.actionID == AbilityActionID.ErraticMovement)
                                        {
                                            if (ability.targetAnimStateID == AnimStateID.Nil
                                                || ability.additionalTargetAnimStateID == AnimStateID.Nil)
                                            {
                                                ability.isActivating = false;
                                                continue;
                                            }

                                            // Erratic movement picks one of three moves: left for
                                            // rand ≤ 0.3, right for rand ≤ 0.6, forward otherwise.
                                            // The move target is stored in indicatedSpawnPos, and
                                            // the speed is drawn between defaultSpeed and
                                            // abilityParameter.x.
                                            Random r = VectorKit.GetRandom(entities[k], seed, heroPos);
                                            // One generator supplies the move choice, the speed,
                                            // the timer and the offsets, in that order.
                                            float rand = r.NextFloat(0f, 1f);
                                            var traformMatrix = new float4x4(
                                                new float3x3(rotations[k].Value),
                                                translations[k].Value
                                            );

                                            // Example: defaultSpeed 3 and abilityParameter.x 6
                                            // give a speed between 3 and 6. The value serves as
                                            // the move distance and, scaled by levelSpeedMod, as
                                            // the requested speed.
                                            float speed = r.NextFloat(seekTarget.defaultSpeed, ability.abilityParameter.x);

                                            // Erratic movement goes straight to operating and
                                            // skips the commit block, so activationCount is not
                                            // raised here.
                                            ability.isOperating = true;
                                            ability.isActivating = false;
                                            // The timer is drawn from [0, cooldownTime).
                                            ability.timer = r.NextFloat(0f, ability.cooldownTime);
                                            unitMove.isStationary = false;
                                            unitMove.lockRotation = false;
                                            unitMove.isErraticMovement = true;

                                            // Sideways moves go speed units left or right with a
                                            // forward or back offset within ±abilityParameter.y.
                                            // The forward move goes between speed ×
                                            // abilityParameter.z and speed ahead.
                                            if (rand <= .3f)
                                            {
                                                // Example: a unit at the origin with identity
                                                // rotation and speed 4 gets a left target of (-4, 0,
                                                // z), with z drawn from the abilityParameter.y
                                                // range.
                                                float3 dir = math.transform(
                                                    traformMatrix,
                                                    new float3(
                                                        -speed,
                                                        0,
                                                        r.NextFloat(ability.abilityParameter.y, -ability.abilityParameter.y)
                                                    )
                                                );
                                                ability.indicatedSpawnPos = dir;
                                                animator.triggerState = AnimStateID.EliteMoveLeft;
                                            }
                                            else if (rand <= .6f)
                                            {
                                                float3 dir = math.transform(
                                                    traformMatrix,
                                                    new float3(
                                                        speed,
                                                        0,
                                                        r.NextFloat(ability.abilityParameter.y, -ability.abilityParameter.y)
                                                    )
                                                );
                                                ability.indicatedSpawnPos = dir;
                                                animator.triggerState = AnimStateID.EliteMoveRight;
                                            }
                                            else
                                            {
                                                float3 dir = math.transform(
                                                    traformMatrix,
                                                    new float3(
                                                        0, 0,
                                                        r.NextFloat(
                                                            speed * ability.abilityParameter.z,
                                                            speed
                                                        )
                                                    )
                                                );
                                                ability.indicatedSpawnPos = dir;
                                                animator.triggerState = AnimStateID.ExitToCharging;
                                                // Only the forward move locks rotation. The sideways
                                                // moves leave it unlocked as set above.
                                                unitMove.lockRotation = true;
                                            }

                                            animator.isTriggering = true;

                                            // The requested speed is the drawn speed times
                                            // levelSpeedMod, in the first slot of the value
                                            // vector.
                                            commandQueue.Enqueue(new AbilityCommand
                                            {
                                                commandType = AbilityCommand.AbilityCommandID.EnemyMoveSpeedChange,
                                                entity = entity,
                                                value = new float4(
                                                    speed * unitMove.levelSpeedMod,
                                                    float3.zero
                                                )
                                            });

                                            commandQueue.Enqueue(new AbilityCommand
                                            {
                                                commandType = AbilityCommand.AbilityCommandID.FsmForceVisualUpdate,
                                                entity = entity,
                                                value = ability.abilityParameter
                                            });
                                            continue;
                                        }

                                        // Starting a combo points targetFrame at the first step's
                                        // frame, so the activating phase fires step 0 when the
                                        // animation reaches it.
                                        if (ability.hasComboAtk)
                                        {
                                            // No continue follows, so a combo also passes through
                                            // the later checks, including the indicator branch for
                                            // Attack01 or combo attacks.
                                            ability.isComboAttacking = true;
                                            ability.isOperating = true;

                                            var _hash = (int)ability.spawnID;
                                            if (comboAttackInfoHashMap.ContainsKey(_hash))
                                            {
                                                ref ComboAttackInfo cInfo = ref comboAttackInfoHashMap[_hash].Value;
                                                // Without a combo entry, targetFrame keeps its
                                                // previous value.
                                                ability.targetFrame = cInfo.comboAttackProjectileInfo[0].frame;
                                            }
                                        }

                                        // Removal spawns stand still, resist knockback and play
                                        // the target state. The spawn itself happens when the
                                        // frame activates.
                                        if (ability.removalOnActivation
                                            && ability.abilityType == UnitAbilityType.SpawnEntity
                                            && ability.activationType == UnitAbilityActivationType.AnimStateBased)
                                        {
                                            // The item is read only to decide whether an indicator
                                            // is drawn.
                                            SpawnAbilityItemInfo a = itemHashMap[(int)ability.spawnID];
                                            float3 pos = translations[k].Value;

                                            if (a.spawnInfo.hasIndicator)
                                            {
                                                // The indicator receives the unit's own position
                                                // where other calls pass heroPos.
                                                UnitAbilitySystem.SpawnIndicators(
                                                    unfilteredChunkIndex,
                                                    entity,
                                                    in itemHashMap,
                                                    ref ability,
                                                    ref frameControl,
                                                    ecb,
                                                    pos,
                                                    translations[k].Value,
                                                    rotations[k].Value,
                                                    in projectileHashMap
                                                );
                                            }

                                            // The removal spawn enters operating directly from the
                                            // idle phase, and its flags are set before the target
                                            // state is triggered.
                                            ability.isOperating = true;
                                            ability.isActivating = false;
                                            unitMove.isStationary = true;
                                            unitMove.isKnockbackResist = true;

                                            animator.triggerState = ability.targetAnimStateID;
                                            animator.isTriggering = true;
                                            continue;
                                        }

                                        // While the hero is not ahead, abilities that need it
                                        // clear keep-distance so the unit can close in.
                                        // Stop-and-spawn restores it after firing.
                                        if (ability.abilityType == UnitAbilityType.SpawnEntity
                                            && ability.stopAndSpawn
                                            && !UnitAbilitySystem.IsHeroForward(
                                                heroPos,
                                                translations[k].Value,
                                                rotations[k].Value,
                                                unitStat.parameters.w))
                                        {
                                            // Abilities that do not require the hero ahead simply
                                            // wait, with isActivating still set.
                                            if (!UnitAbilitySystem.AbilityRequireHeroForward(ability.actionID)) continue;
                                            if (seekTarget.keepDistanceBehavior != KeepDistanceBehavior.Nil)
                                            {
                                                seekTarget.keepDistanceBehavior = KeepDistanceBehavior.Nil;
                                            }

                                            // Each keep-distance field is written only when it is
                                            // not already cleared.
                                            if (seekTarget.keepDistance == 0f) continue;
                                            seekTarget.keepDistance = 0f;
                                            continue;
                                        }

                                        // Teleport needs the hero in range and the animator in
                                        // Exit. Otherwise both phase flags are cleared.
                                        if (ability.actionID == AbilityActionID.TeleportNearPlayer)
                                        {
                                            // On failure nothing is triggered, no indicator is
                                            // drawn and no command is queued.
                                            if (!UnitAbilitySystem.CheckInRangeCanPerformAttack(
                                                heroPos,
                                                translations[k].Value,
                                                rotations[k].Value,
                                                ability.abilityParameter.z,
                                                ability.withinRadius
                                            )
                                            || animator.currentState != AnimStateID.Exit)
                                            {
                                                ability.isActivating = false;
                                                ability.isOperating = false;
                                                continue;
                                            }

                                            // Without an additional state the teleport neither
                                            // stops the unit nor enters operating, but the
                                            // indicator and the commands below are still issued.
                                            if (ability.additionalTargetAnimStateID != AnimStateID.Nil)
                                            {
                                                animator.triggerState = ability.additionalTargetAnimStateID;
                                                animator.isTriggering = true;

                                                unitMove.isKnockbackResist = true;
                                                unitMove.isStationary = true;
                                                unitMove.lockRotation = false;
                                                ability.isOperating = true;
                                            }

                                            if (ability.spawnID != AbilitySpawnID.Entity_nil
                                                && itemHashMap[(int)ability.spawnID].spawnInfo.hasIndicator)
                                            {
                                                UnitAbilitySystem.SpawnIndicators(
                                                    unfilteredChunkIndex,
                                                    entity,
                                                    in itemHashMap,
                                                    ref ability,
                                                    ref frameControl,
                                                    ecb,
                                                    heroPos,
                                                    translations[k].Value,
                                                    rotations[k].Value,
                                                    in projectileHashMap
                                                );
                                            }

                                            // Both commands carry the whole abilityParameter
                                            // vector.
                                            commandQueue.Enqueue(new AbilityCommand
                                            {
                                                commandType = AbilityCommand.AbilityCommandID.FsmForceVisualUpdate,
                                                entity = entity,
                                                value = ability.abilityParameter
                                            });

                                            commandQueue.Enqueue(new AbilityCommand
                                            {
                                                commandType = AbilityCommand.AbilityCommandID.RandomTransform,
                                                entity = entity,
                                                value = ability.abilityParameter
                                            });
                                            continue;
                                        }

                                        if (ability.actionID == AbilityActionID.HoundCharge)
                                        {
                                            if (!UnitAbilitySystem.IsHeroForward(
                                                heroPos,
                                                translations[k].Value,
                                                rotations[k].Value,
                                                ability.abilityParameter.z))
                                            {
                                                ability.isActivating = false;
                                                continue;
                                            }

                                            // Without an additional state the hound charge only
                                            // clears nothing and triggers nothing, leaving
                                            // isActivating set.
                                            if (ability.additionalTargetAnimStateID != AnimStateID.Nil)
                                            {
                                                unitMove.isKnockbackResist = true;

                                                ability.isOperating = true;
                                                animator.triggerState = ability.additionalTargetAnimStateID;
                                                animator.isTriggering = true;
                                            }

                                            // A positive abilityParameter.w also requests
                                            // RandomTransform for the hound charge.
                                            if (ability.abilityParameter.w > 0f)
                                            {
                                                commandQueue.Enqueue(new AbilityCommand
                                                {
                                                    commandType = AbilityCommand.AbilityCommandID.RandomTransform,
                                                    entity = entity,
                                                    value = ability.abilityParameter
                                                });
                                            }
                                            continue;
                                        }

                                        // The indicator is placed at the hero position plus the
                                        // item offset and up to ±jitterRadius horizontally. Melee
                                        // items draw it from the unit's strike origin instead.
                                        if (ability.actionID == AbilityActionID.ChargingProjectileOnDelay
                                            && ability.abilityType == UnitAbilityType.PerformAction)
                                        {
                                            if (!UnitAbilitySystem.CheckInRangeCanPerformAttack(
                                                heroPos,
                                                translations[k].Value,
                                                rotations[k].Value,
                                                ability.abilityParameter.z,
                                                ability.withinRadius)
                                            )
                                            {
                                                ability.isActivating = false;
                                                continue;
                                            }

                                            var a = itemHashMap[(int)ability.spawnID];
                                            // The hero position is stored before any jitter. The
                                            // jittered point goes only to the indicator, and the
                                            // projectile later starts from the stored position
                                            // with its own jitter.
                                            ability.indicatedSpawnPos = heroPos;

                                            if (a.spawnInfo.hasIndicator)
                                            {
                                                Random r = VectorKit.GetRandom(
                                                    entities[k],
                                                    translations[k].Value
                                                );

                                                float jitter = a.spawnInfo.jitterRadius;
                                                float3 endPos = ability.indicatedSpawnPos;

                                                // Example: a hero at (5, 0, 5), spawnOffset (0, 0.5,
                                                // 0) and jitter 1 give an end point between (4, 0.5,
                                                // 4) and (6, 0.5, 6).
                                                endPos += a.spawnInfo.spawnOffset +
                                                    new float3(
                                                        r.NextFloat(-jitter, jitter),
                                                        0f,
                                                        r.NextFloat(-jitter, jitter)
                                                    );

                                                if (a.spawnInfo.projectileSpawnMode == ProjectileAbilitySpawnMode.Melee)
                                                {
                                                    // The melee origin follows the same rule as spawn
                                                    // origins in the commit block.
                                                    float3 origin = math.transform(
                                                        new float4x4(
                                                            new float3x3(rotations[k].Value),
                                                            translations[k].Value
                                                        ),
                                                        a.spawnInfo.spawnOffset
                                                    );

                                                    if (a.spawnInfo.scaleForwardDistance != 0f)
                                                    {
                                                        if (!a.spawnInfo.followUnitForwardDirection)
                                                        {
                                                            origin += math.normalize(heroPos - origin) * a.spawnInfo.scaleForwardDistance;
                                                        }
                                                        else
                                                        {
                                                            origin += math.mul(rotations[k].Value, math.forward()) * a.spawnInfo.scaleForwardDistance;
                                                        }
                                                    }

                                                    UnitAbilitySystem.SpawnIndicators(
                                                        unfilteredChunkIndex,
                                                        entity,
                                                        in itemHashMap,
                                                        ref ability,
                                                        ref frameControl,
                                                        ecb,
                                                        origin,
                                                        endPos,
                                                        rotations[k].Value,
                                                        in projectileHashMap
                                                    );
                                                }
                                                else
                                                {
                                                    UnitAbilitySystem.SpawnIndicators(
                                                        unfilteredChunkIndex,
                                                        entity,
                                                        in itemHashMap,
                                                        ref ability,
                                                        ref frameControl,
                                                        ecb,
                                                        ability.indicatedSpawnPos,
                                                        endPos,
                                                        rotations[k].Value,
                                                        in projectileHashMap
                                                    );
                                                }
                                                a.spawnInfo.hasIndicator = false;
                                            }

                                            // Knockback resistance and operating are set whether
                                            // or not an indicator was drawn.
                                            unitMove.isKnockbackResist = true;
                                            ability.isOperating = true;

                                            // This plays the target state, whereas aiming below
                                            // plays the additional state.
                                            animator.triggerState = ability.targetAnimStateID;
                                            animator.isTriggering = true;
                                            continue;
                                        }

                                        // Aiming shows its indicator from the hero to the unit's
                                        // own strike origin, then plays the additional state while
                                        // still free to rotate.
                                        if (ability.actionID == AbilityActionID.AimingFollowPlayer
                                            && ability.abilityType == UnitAbilityType.PerformAction)
                                        {
                                            if (!UnitAbilitySystem.CheckInRangeCanPerformAttack(
                                                heroPos,
                                                translations[k].Value,
                                                rotations[k].Value,
                                                ability.abilityParameter.z,
                                                ability.withinRadius)
                                            )
                                            {
                                                ability.isActivating = false;
                                                continue;
                                            }

                                            var a = itemHashMap[(int)ability.spawnID];

                                            if (a.spawnInfo.hasIndicator)
                                            {
                                                // endPos is the unit's strike origin, computed like
                                                // a spawn origin.
                                                float3 endPos
                                                    = math.transform(
                                                        new float4x4(
                                                            new float3x3(rotations[k].Value),
                                                            translations[k].Value
                                                        ),
                                                        a.spawnInfo.spawnOffset
                                                    );

                                                if (a.spawnInfo.scaleForwardDistance != 0f)
                                                {
                                                    if (!a.spawnInfo.followUnitForwardDirection)
                                                    {
                                                        endPos += math.normalize(heroPos - endPos) * a.spawnInfo.scaleForwardDistance;
                                                    }
                                                    else
                                                    {
                                                        endPos += math.mul(rotations[k].Value, math.forward()) * a.spawnInfo.scaleForwardDistance;
                                                    }
                                                }

                                                UnitAbilitySystem.SpawnIndicators(
                                                    unfilteredChunkIndex,
                                                    entity,
                                                    in itemHashMap,
                                                    ref ability,
                                                    ref frameControl,
                                                    ecb,
                                                    heroPos,
                                                    endPos,
                                                    rotations[k].Value,
                                                    in projectileHashMap
                                                );
                                                a.spawnInfo.hasIndicator = false;
                                            }

                                            unitMove.isStationary = true;
                                            unitMove.lockRotation = false;
                                            unitMove.isKnockbackResist = true;
                                            // The aiming ability enters operating from here, and
                                            // the commit block later unlocks rotation after
                                            // firing.
                                            ability.isOperating = true;

                                            animator.triggerState = ability.additionalTargetAnimStateID;
                                            animator.isTriggering = true;

                                            commandQueue.Enqueue(new AbilityCommand
                                            {
                                                commandType = AbilityCommand.AbilityCommandID.FsmForceVisualUpdate,
                                                entity = entity,
                                                value = ability.abilityParameter
                                            });
                                            continue;
                                        }

                                        // A non-zero indicatedSpawnPos is treated as a unit-local
                                        // offset for this attack's indicator. A zero value skips
                                        // the indicator and range checks.
                                        if (ability.targetAnimStateID == AnimStateID.Attack01
                                            || ability.hasComboAtk)
                                        {
                                            // Example: indicatedSpawnPos (0, 0, 3) with identity
                                            // rotation draws the indicator 3 units ahead of the
                                            // unit.
                                            if (!ability.indicatedSpawnPos.Equals(float3.zero))
                                            {
                                                // The range check only cancels the attack when
                                                // abilityParameter.z is positive. A zero parameter
                                                // means no range requirement.
                                                if (!UnitAbilitySystem.CheckInRangeCanPerformAttack(heroPos,
                                                 translations[k].Value,
                                                 rotations[k].Value,
                                                 ability.abilityParameter.z,
                                                 ability.withinRadius)
                                                && ability.abilityParameter.z > 0f
                                                )
                                                {
                                                    ability.isActivating = false;
                                                    continue;
                                                }

                                                // The item is read only for its indicator settings.
                                                var a = itemHashMap[(int)ability.spawnID];

                                                if (a.spawnInfo.hasIndicator)
                                                {
                                                    float3 endPos
                                                        = math.transform(
                                                            new float4x4(
                                                                new float3x3(rotations[k].Value),
                                                                translations[k].Value
                                                            ),
                                                            ability.indicatedSpawnPos
                                                        );

                                                    if (a.spawnInfo.scaleForwardDistance != 0f)
                                                    {
                                                        if (!a.spawnInfo.followUnitForwardDirection)
                                                        {
                                                            endPos += math.normalize(heroPos - endPos) * a.spawnInfo.scaleForwardDistance;
                                                        }
                                                        else
                                                        {
                                                            endPos += math.mul(rotations[k].Value, math.forward()) * a.spawnInfo.scaleForwardDistance;
                                                        }
                                                    }

                                                    UnitAbilitySystem.SpawnIndicators(
                                                        unfilteredChunkIndex,
                                                        entity,
                                                        in itemHashMap,
                                                        ref ability,
                                                        ref frameControl,
                                                        ecb,
                                                        heroPos,
                                                        endPos,
                                                        rotations[k].Value,
                                                        in projectileHashMap
                                                    );
                                                }

                                                // These attacks trigger their target state here and
                                                // skip the default trigger, seek and rotation lock
                                                // below.
                                                animator.triggerState = ability.targetAnimStateID;
                                                animator.isTriggering = true;
                                                continue;
                                            }
                                        }

                                        // Default path for the state-driven abilities that reach
                                        // this point: play the target state. No continue follows,
                                        // so seeking and the rotation lock below still apply.
                                        animator.triggerState = ability.targetAnimStateID;
                                        animator.isTriggering = true;
                                    }
                                    else
                                    {
                                        // Frame-track abilities switch to their track and stand
                                        // still instead of triggering an anim state.
                                        frameControl.targetTrack = ability.targetTrackId;
                                        // Standing still keeps the unit in place while its ability
                                        // track plays. The idle phase releases it after the first
                                        // activation, once the controller is back on track 0.
                                        unitMove.isStationary = true;
                                    }

                                    // Seeking makes the frame controller jump toward targetFrame.
                                    // The activating phase cancels the seek once the frame is
                                    // reached.
                                    if (ability.useSeekFrame)
                                    {
                                        // targetFrame is narrowed to short for the frame
                                        // controller, so ability frames are expected to fit in
                                        // that range.
                                        frameControl.seekFrame = true;
                                        frameControl.targetFrame = (short)ability.targetFrame;
                                    }

                                    // Rotation is locked only for abilities that require it.
                                    if (!UnitAbilitySystem.RequireLockRotation(ref ability)) continue;
                                    unitMove.lockRotation = true;
                                }
                            }
                            else if (ability.activationCondition == UnitAbilityActivationCondition.OutOfSight
                                && VectorKit.IsOutOfSight(heroPos, heroForward, translations[k].Value))
                            {
                                // The flag is raised only while the unit is out of sight in this
                                // frame. The activating phase counts it on the next pass without
                                // checking sight again.
                                ability.isActivating = true;

                                if (ability.activationType == UnitAbilityActivationType.AnimStateBased)
                                {
                                    animator.triggerState = ability.targetAnimStateID;
                                    animator.isTriggering = true;
                                }
                                else
                                {
                                    // Frame-track abilities only request their track here. Unlike
                                    // the FrameReady path, they are not made stationary.
                                    frameControl.targetTrack = ability.targetTrackId;
                                }
                            }
                        }

                        #endregion
                    }
                }
            }
        }
    }
}
