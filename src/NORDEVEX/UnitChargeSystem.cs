/*
 * Drives charge-style movement and animation timing for enemy entities that have both the charging
 * and chargeSystem flags set on their UnitMoveComponent. OnCreate builds two persistent lookup
 * maps: charge-line curves, copied into blob assets from a Resources manifest, and per-enemy
 * animation descriptions fetched from AnimatorSystem. OnUpdate does nothing until Resolve has
 * supplied the hero position provider. It then schedules a parallel pass that places each entity's
 * display frame in an animation window (wind-up, forward, recovery or return). For that phase it
 * sets movement flags, moves the translation along a sampled curve, and rescales track speeds so
 * the animation spans the intended time.
 */
using System;
using DG.Tweening;
using System.Runtime.CompilerServices;
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Jobs;
using Unity.Mathematics;
using Unity.Transforms;
using UnityEngine;
using VContainer;
using Random = Unity.Mathematics.Random;


namespace NORDEVEX
{
    [UpdateAfter(typeof(SeekTargetSystem))]
    public partial class UnitChargeSystem : SystemBase, IDynamicResolveSystem
    {
        /// <summary>
        /// Assigned by Resolve from the shared container; OnUpdate reads it only after _resolved is
        /// true.
        /// </summary>
        private IHeroPositionProvider _positionProvider;
        /// <summary>
        /// Charge-line curves keyed by ChargeLineID cast to int, built in OnCreate and disposed in
        /// OnDestroy; OnUpdate copies it to a local so the job lambda can use it.
        /// </summary>
        private NativeParallelHashMap<int, BlobAssetReference<NativeAnimationStream3Desc>> _stream3HashMap;
        /// <summary>
        /// Animation descriptions keyed by enemy ID cast to int; enemies whose manifest entry has
        /// no animationData get no entry here.
        /// </summary>
        private NativeParallelHashMap<int, BlobAssetReference<AnimationDataDesc>> _animationHashMap;
        /// <summary>
        /// Used in OnCreate to fetch each enemy's animation description.
        /// </summary>
        private AnimatorSystem animSystem;
        /// <summary>
        /// Gate for OnUpdate; set by Resolve and cleared by UnResolve.
        /// </summary>
        private bool _resolved = false;

        #region methods

        

        /// <summary>
        /// Returns the playback rate that makes a frame span last `duration` seconds. Example:
        /// frames 10 to 40 at 30 fps take 1 s at normal speed, so a duration of 0.5 gives a rate of
        /// 2.
        /// </summary>
        private static float3 SyncAnimationTrackSpeeds(float endFrame, float startFrame, float duration, float fps)
        {
            // Seconds the span takes at rate 1; abs lets start and end be passed in either order.
            var normalTime = math.abs(endFrame - startFrame) / fps;
            
            // A zero duration falls back to normal speed rather than dividing by zero; the scalar
            // is broadcast to all three components.
            float3 result = duration == 0 ? 1f : normalTime / duration;
            // Only the first two tracks get the rate; the third track speed is set to 0.
            float3 result2 = new float3(result.x, result.y, 0f);
            return result2;
        }

        /// <summary>
        /// Samples a charge-line curve at the point matching the current display frame's position
        /// inside the window frameData.x..frameData.y, interpolating between the two nearest stored
        /// samples.
        /// </summary>
        private static float3 ChargeLineSample(
            ref NativeParallelHashMap<int, BlobAssetReference<NativeAnimationStream3Desc>> stream3HashMap,
            ChargeLineID chargeLineID, ref DisplayFrame displayFrame, float distance, in float3 frameData,
            bool back = false)
        {
            ref var chargeLine = ref stream3HashMap[(int)chargeLineID].Value;
            // Maps the window linearly onto sample indices. Example: window 10..40, 31 samples,
            // display frame 25 gives index 15.
            var frame = math.remap(frameData.x, frameData.y, 0, chargeLine.frameCount - 1, displayFrame.Value);
            if (back)
            {
                // Reversed mapping walks the curve from its last sample to its first; in the same
                // example display frame 10 gives index 30.
                frame = math.remap(frameData.x, frameData.y, chargeLine.frameCount - 1, 0, displayFrame.Value);
            }

            // The lower index is floored and kept at or above 0; the upper one is the next sample
            // but never past the last, and when both are equal the blend factor is 0. Example:
            // 15.4 blends samples 15 and 16 with t = 0.4.
            var index0 = math.max(0, (int)math.floor(frame));
            var index1 = math.min(chargeLine.frameCount - 1, index0 + 1);
            var t = index0 == index1 ? 0 : math.unlerp(index0, index1, frame);
            var p0 = chargeLine.stream3[index0];
            var p1 = chargeLine.stream3[index1];
            return math.lerp(p0, p1, t);
        }

        /// <summary>
        /// Collects the spring ready, jump and jump-back states as the three columns of a matrix,
        /// each holding (frameStart, frameEnd, playbackSpeed). Callers use .x and .y as window
        /// bounds and .z as a speed factor.
        /// </summary>
        private static float3x3 GetSpringAnimationData(
            ref NativeParallelHashMap<int, BlobAssetReference<AnimationDataDesc>> animationHashMap, EnemyID enemyID)
        {
            ref var animationDataDesc = ref animationHashMap[(int)enemyID].Value;
            var chargeStateIndex1 = animationDataDesc.GetStateIndex((AnimStateID)(short)SpecialAttackStateID.AtkSpringReady);
            ref var chargeStateInfo1 = ref animationDataDesc.states[chargeStateIndex1];
            var chargeStateIndex2 = animationDataDesc.GetStateIndex((AnimStateID)(short)SpecialAttackStateID.AtkSpringJump);
            ref var chargeStateInfo2 = ref animationDataDesc.states[chargeStateIndex2];
            var chargeStateIndex3 = animationDataDesc.GetStateIndex((AnimStateID)(short)SpecialAttackStateID.AtkSpringJumpBack);
            ref var chargeStateInfo3 = ref animationDataDesc.states[chargeStateIndex3];
            var finalResult = new float3x3(
                new float3((float)chargeStateInfo1.frameStart, chargeStateInfo1.frameEnd,chargeStateInfo1.playbackSpeed),
                new float3((float)chargeStateInfo2.frameStart, chargeStateInfo2.frameEnd, chargeStateInfo2.playbackSpeed),
                new float3((float)chargeStateInfo3.frameStart, chargeStateInfo3.frameEnd,chargeStateInfo3.playbackSpeed)
            );
            return finalResult;
        }

        /// <summary>
        /// Same layout as GetSpringAnimationData, for the Charge, Move and AtkJumpLand states. The
        /// handlers read these as the wind-up, forward and recovery windows.
        /// </summary>
        private static float3x3 GetChargeAnimationData(
            ref NativeParallelHashMap<int, BlobAssetReference<AnimationDataDesc>> animationHashMap, EnemyID enemyID)
        {
            ref var animationDataDesc = ref animationHashMap[(int)enemyID].Value;
            var chargeStateIndex1 = animationDataDesc.GetStateIndex((AnimStateID)(short)StandardStateID.Charge);
            ref var chargeStateInfo1 = ref animationDataDesc.states[chargeStateIndex1];
            var chargeStateIndex2 = animationDataDesc.GetStateIndex((AnimStateID)(short)StandardStateID.Move);
            ref var chargeStateInfo2 = ref animationDataDesc.states[chargeStateIndex2];
            var chargeStateIndex3 =
                animationDataDesc.GetStateIndex((AnimStateID)(short)AttackStateID.AtkJumpLand);
            ref var chargeStateInfo3 = ref animationDataDesc.states[chargeStateIndex3];
            var finalResult = new float3x3(
                new float3((float)chargeStateInfo1.frameStart, chargeStateInfo1.frameEnd,
                    chargeStateInfo1.playbackSpeed),
                new float3((float)chargeStateInfo2.frameStart, chargeStateInfo2.frameEnd,
                    chargeStateInfo2.playbackSpeed),
                new float3((float)chargeStateInfo3.frameStart, chargeStateInfo3.frameEnd,
                    chargeStateInfo3.playbackSpeed)
            );
            return finalResult;
        }

        #endregion

        #region Charge Pattern Handler

        /// <summary>
        /// Jump that arcs from chargeSourcePosition to a chargeTarget picked during wind-up,
        /// optionally aimed at a predicted hero position. Travel time is counted down in
        /// charge.timer, and height comes from the charge-line curve.
        /// </summary>
        private static void GroundSlamChargeHandler(
            ref ChargeComponent charge,
            ref AnimatorComponent animator,
            ref UnitMoveComponent uc,
            ref NativeParallelHashMap<int, BlobAssetReference<AnimationDataDesc>> animationHashMap,
            ref NativeParallelHashMap<int, BlobAssetReference<NativeAnimationStream3Desc>> stream3HashMap,
            ref DisplayFrame df,
            ref FrameControlComponent frameControl,
            ref SeekTarget seekTarget,
            float3 heroPos,
            float3 heroForward,
            ref Translation trans,
            ref Rotation rots,
            float deltaTime,
            float3x3 animationData
        )
        {
            var a = animationData.c0; //charge Frame
            var b = animationData.c1; // move frame
            var c = animationData.c2; // recover frame
            // Peak-height scale for the arc. Example: a charge distance of 10 gives 3.5 times the
            // curve's y value.
            var yOffset = charge.chargeDistance.x * 0.35f;
            // Seconds the forward leg should take. Speed is floored at 0.03 so it is never zero.
            // Example: distance 10, factor 1, speed 5 gives 2 s. additionalParameters.z here is
            // the value written by the previous wind-up frame.
            var move2Timing = (charge.chargeDistance.x * charge.additionalParameters.z) /
                              math.max(seekTarget.speed, 0.03f);
            var lenToHero = math.distance(trans.Value, heroPos);
            // Random stream from VectorKit.GetRandom using the floored charge distance and the
            // hero position, used only for target jitter below.
            var rand = VectorKit.GetRandom((UnitEliteMovementSystem.FloorToInt(charge.chargeDistance.x)), heroPos);


            #region  behaviour state update

            // Windows are tested in order, so an overlapping frame takes the earlier phase; a
            // frame outside every window keeps the previous behaviour.
            if (df.Value >= a.x && df.Value <= a.y)
            {
                charge.chargeBehaviour = UnitChargeBehaviour.StartCharge;
            }
            else if (df.Value >= b.x && df.Value <= b.y)
            {
                charge.chargeBehaviour = UnitChargeBehaviour.ChargeForward;
            }
            else if (df.Value >= c.x && df.Value <= c.y)
            {
                charge.chargeBehaviour = UnitChargeBehaviour.EndCharge;
            }

            #endregion

            #region  behaviour effect update

            switch (charge.chargeBehaviour)
            {
                case UnitChargeBehaviour.StartCharge:
                    uc.isKnockbackResist = true;
                    uc.isStationary = true;

                    // Stretches the wind-up clip to last charge.delay seconds at 30 fps.
                    frameControl.trackSpeeds = SyncAnimationTrackSpeeds(a.y, a.x, charge.delay, 30);
                    // Reset on every wind-up frame, so the countdown starts full when the forward
                    // phase begins.
                    charge.timer = move2Timing;
                    // Uses the short-range factor parameters.y when the hero is nearer than
                    // parameters.x, otherwise 1; this feeds the next frame's travel time and the
                    // prediction distance.
                    charge.additionalParameters.z = lenToHero < charge.parameters.x ? charge.parameters.y : 1;

                    // Target pos update
                    
                    if (charge.isPredictHero)
                    {
                        
                        // Leads the hero along its forward vector by the factor above times speed,
                        // delta time and at least 1; the result is pinned to the ground plane.
                        var targetPos = heroPos + heroForward * charge.additionalParameters.z * seekTarget.speed *
                            deltaTime * math.max(charge.additionalParameters.y, 1);
                        targetPos = targetPos.toPinnedY();
                        var targetM4x4 = new float4x4(new float3x3(rots.Value), targetPos);
                        // Adds a random offset on the local x and z axes in the unit's rotation
                        // frame, in the range ±(parameters.y + additionalParameters.w) times speed
                        // times delta time.
                        if (charge.boolParameter)
                        {
                            targetM4x4 = new float4x4(new float3x3(rots.Value), targetPos);
                            targetPos = math.transform(targetM4x4, new float3(
                                seekTarget.speed * deltaTime *
                                rand.NextFloat(charge.parameters.y + charge.additionalParameters.w,
                                    -charge.parameters.y - charge.additionalParameters.w),
                                0,
                                seekTarget.speed * deltaTime *
                                rand.NextFloat(charge.parameters.y + charge.additionalParameters.w,
                                    -charge.parameters.y - charge.additionalParameters.w)
                            )).toPinnedY();
                        }

                        // When UnitAbilitySystem.IsHeroForward rejects the target with 90, the
                        // handler returns before turning or retargeting, so the earlier
                        // chargeTarget stays.
                        if (!UnitAbilitySystem.IsHeroForward(targetPos, charge.chargeSourcePosition, rots.Value,
                            90)) return;
                        // hero direction
                        var v = math.normalize((targetPos - charge.chargeSourcePosition).toPinnedY());
                        // target rotation
                        var tq = quaternion.LookRotationSafe(v, math.up());
                        // Turns partway toward the target each frame, by rotationSpeed times delta
                        // time.
                        rots.Value = math.nlerp(rots.Value, tq, seekTarget.rotationSpeed * deltaTime);
                        // The new target lies straight ahead of the current position along the
                        // target rotation. Its distance is clamped between parameters.x and
                        // chargeDistance.y; example: 3 to the target with limits 5 and 12 gives 5.
                        targetM4x4 = new float4x4(new float3x3(tq), trans.Value);
                        var lenToTargetPos = math.distance(trans.Value, targetPos);
                        charge.chargeTarget = math.transform(targetM4x4, new float3(0, 0,
                            math.clamp(lenToTargetPos, charge.parameters.x, charge.chargeDistance.y)));
                        // The stored distance is updated so later frames' arc height, travel time
                        // and stop test use it.
                        charge.chargeDistance.x = math.distance(trans.Value, charge.chargeTarget);
                        charge.chargeDirection = v;
                    }
                    break;
                case UnitChargeBehaviour.ChargeForward:
                    // Ends the leg when the unit has travelled the charge distance or the
                    // countdown has run out, snapping to the target on the ground plane.
                    if (math.distance(charge.chargeSourcePosition, trans.Value) >= charge.chargeDistance.x ||
                        charge.timer < 0)
                    {
                        trans.Value = charge.chargeTarget.toPinnedY();
                        return;
                    }

                    // Progress runs from 0 to 1 as the timer drains. Example: 2 s of travel with
                    // 1.5 s left gives 0.25.
                    charge.timer -= deltaTime;
                    var t = math.clamp(1 - (charge.timer / move2Timing), 0, 1);

                    uc.isStationary = false;
                    uc.keepAlive = true;

                    // Reversed sampling over the move window supplies the arc profile; only its y
                    // value is used.
                    var r = ChargeLineSample(ref stream3HashMap, charge.chargeLineID, ref df,
                        charge.chargeDistance.x, b, true);
                    // Horizontal position is a straight blend from source to target; height is
                    // then overwritten from the curve.
                    trans.Value = math.lerp(charge.chargeSourcePosition, charge.chargeTarget, t);
                    trans.Value.y = r.y * yOffset;
                    if (charge.isPredictHero)
                    {
                        // Blends the facing toward the source-to-target direction by how far the
                        // display frame is through the move window.
                        var chargeTime = math.clamp((df.Value - b.x) / (b.y - b.x), 0, 1);
                        var q = quaternion.LookRotationSafe(charge.chargeTarget - charge.chargeSourcePosition.toPinnedY(),
                            math.up());
                        rots.Value = math.nlerp(rots.Value, q, chargeTime);
                    }

                    // Stretches the move clip to match the computed travel time.
                    frameControl.trackSpeeds = SyncAnimationTrackSpeeds(b.y, b.x, move2Timing, 30);
                    break;
                case UnitChargeBehaviour.EndCharge:
                    // Clears both charging flags, so the outer pass skips this entity from the
                    // next frame on.
                    charge.timer = 0;
                    uc.keepAlive = false;
                    uc.isKnockbackResist = false;
                    uc.isStationary = true;
                    uc.knockbackForce = 0;
                    uc.charging = false;
                    uc.chargeSystem = false;
                    uc.chargeDirection = float3.zero;
                    break;
            }

            #endregion
        }

        /// <summary>
        /// Straight dash along chargeDirection at seek speed; the wind-up and move clips are timed
        /// by parameters.y and parameters.x seconds.
        /// </summary>
        private static void SuicideChargeHandler(
            ref ChargeComponent charge,
            ref AnimatorComponent animator,
            ref UnitMoveComponent uc,
            ref NativeParallelHashMap<int, BlobAssetReference<AnimationDataDesc>> animationHashMap,
            ref NativeParallelHashMap<int, BlobAssetReference<NativeAnimationStream3Desc>> stream3HashMap,
            ref DisplayFrame df,
            ref FrameControlComponent frameControl,
            ref SeekTarget seekTarget,
            ref Translation trans,
            ref Rotation rots,
            float deltaTime,
            float3 targetPos,
            float3x3 animationData
        )
        {
            var a = animationData.c0; //charge Frame
            var b = animationData.c1; // move frame
            var c = animationData.c2; // recover frame

            #region  behaviour state update

            if (df.Value >= a.x && df.Value <= a.y)
            {
                charge.chargeBehaviour = UnitChargeBehaviour.StartCharge;
            }
            else if (df.Value >= b.x && df.Value <= b.y)
            {
                charge.chargeBehaviour = UnitChargeBehaviour.ChargeForward;
            }
            else if (df.Value >= c.x && df.Value <= c.y)
            {
                charge.chargeBehaviour = UnitChargeBehaviour.EndCharge;
            }


            #endregion

            #region  behaviour effect update

            var centerTarget = charge.chargeTarget;
            var targetDistance = charge.chargeDistance.x;
            switch (charge.chargeBehaviour)
            {
                case UnitChargeBehaviour.StartCharge:
                    uc.isKnockbackResist = true;
                    frameControl.trackSpeeds = SyncAnimationTrackSpeeds(a.y, a.x, charge.parameters.y, 30);
                    break;
                case UnitChargeBehaviour.ChargeForward:
                    // The dash stops once the unit is chargeDistance.x away from chargeTarget. It
                    // is set to EndCharge here, and the clean-up case runs on a later frame when
                    // the window check does not pick another phase.
                    if (math.distance(centerTarget, trans.Value) >= targetDistance)
                    {
                        charge.chargeBehaviour = UnitChargeBehaviour.EndCharge;
                        return;
                    }

                    uc.isStationary = false;
                    // Moves at seek speed along the stored direction, with no arc.
                    trans.Value += (seekTarget.speed * charge.chargeDirection * deltaTime);
                    frameControl.trackSpeeds = SyncAnimationTrackSpeeds(b.y, b.x, charge.parameters.x, 30);
                    break;
                case UnitChargeBehaviour.EndCharge:
                    uc.isKnockbackResist = false;
                    uc.charging = false;
                    uc.chargeSystem = false;
                    uc.chargeDirection = float3.zero;
                    uc.knockbackForce = 0;
                    // Returns the behaviour to None after clearing the movement flags.
                    charge.chargeBehaviour = UnitChargeBehaviour.None;
                    break;
            }

            #endregion
        }

        /// <summary>
        /// Forward jump along chargeDirection at seek speed. chargeDistance.x is the stop distance
        /// from chargeTarget, and chargeDistance.y scales the curve's height.
        /// </summary>
        private static void JumpAttackChargeHandler(
            ref ChargeComponent charge,
            ref AnimatorComponent animator,
            ref UnitMoveComponent uc,
            ref NativeParallelHashMap<int, BlobAssetReference<AnimationDataDesc>> animationHashMap,
            ref NativeParallelHashMap<int, BlobAssetReference<NativeAnimationStream3Desc>> stream3HashMap,
            ref DisplayFrame df,
            ref FrameControlComponent frameControl,
            ref SeekTarget seekTarget,
            ref Translation trans,
            ref Rotation rots,
            float deltaTime,
            float3x3 animationData
        )
        {
            var a = animationData.c0; //charge Frame
            var b = animationData.c1; // move frame
            var c = animationData.c2; // recover frame

            #region  behaviour state update

            if (df.Value >= a.x && df.Value <= a.y)
            {
                charge.chargeBehaviour = UnitChargeBehaviour.StartCharge;
            }
            else if (df.Value >= b.x && df.Value <= b.y)
            {
                charge.chargeBehaviour = UnitChargeBehaviour.ChargeForward;
            }
            else if (df.Value >= c.x && df.Value <= c.y)
            {
                charge.chargeBehaviour = UnitChargeBehaviour.EndCharge;
            }


            #endregion

            #region  behaviour effect update

            var centerTarget = charge.chargeTarget;
            var targetDistance = charge.chargeDistance.x;
            var yOffset = charge.chargeDistance.y;
            switch (charge.chargeBehaviour)
            {
                case UnitChargeBehaviour.StartCharge:
                    uc.isKnockbackResist = true;
                    uc.isStationary = true;
                    // Stretches the wind-up clip to last charge.delay seconds at 30 fps.
                    frameControl.trackSpeeds = SyncAnimationTrackSpeeds(a.y, a.x, charge.delay, 30);
                    break;
                case UnitChargeBehaviour.ChargeForward:
                    if (math.distance(centerTarget, trans.Value) >= targetDistance)
                    {
                        // May cause some error
                        trans.Value.y = 0;
                        // Landing leaves horizontal position as is and drops y to the ground.
                        return;
                    }

                    uc.isStationary = false;
                    uc.keepAlive = true;

                    // Reversed sampling over the move window; only the y value is used, as the
                    // jump height profile.
                    var r = ChargeLineSample(ref stream3HashMap, charge.chargeLineID, ref df, targetDistance, b, true);
                    trans.Value += (seekTarget.speed * charge.chargeDirection *deltaTime);
                    trans.Value.y = r.y * yOffset;
                    // Stretches the move clip to the expected flight time, distance over speed.
                    // Example: 8 units at speed 4 is 2 s; a 30-frame window at 30 fps lasts 1 s,
                    // so the rate is 0.5.
                    frameControl.trackSpeeds =
                        SyncAnimationTrackSpeeds(b.y, b.x, targetDistance / seekTarget.speed, 30);
                    break;
                case UnitChargeBehaviour.EndCharge:
                    uc.keepAlive = false;
                    uc.isKnockbackResist = false;
                    uc.isStationary = true;
                    uc.knockbackForce = 0;
                    uc.charging = false;
                    uc.chargeSystem = false;
                    uc.chargeDirection = float3.zero;
                    // Besides clearing the flags, requests a transition to Idle on the animator.
                    animator.nextState = (AnimStateID)StandardStateID.Idle;
                    animator.isTriggering = true;
                    break;
            }

            #endregion
        }

        #endregion

        /// <summary>
        /// Makes OnUpdate skip all work until Resolve is called again.
        /// </summary>
        public void UnResolve()
        {
            _resolved = false;
        }

        /// <summary>
        /// Must run before OnUpdate does any work; fetches the hero position provider from the
        /// shared container.
        /// </summary>
        public void Resolve()
        {
            _positionProvider = CoreLifetimeScope.SharedContainer.Resolve<IHeroPositionProvider>();
            _resolved = true;
        }

        protected override void OnCreate()
        {
            // Each charge line becomes a blob asset. A temporary BlobBuilder copies the stream
            // samples, the blob is created with persistent memory, and the builder is disposed
            // each iteration.
            var chargeLineManifest =
                Resources.Load<EnemyChargeLineDataManifest>("Manifests/EnemyChargeLineDataManifest");
            _stream3HashMap =
                new NativeParallelHashMap<int, BlobAssetReference<NativeAnimationStream3Desc>>(
                    chargeLineManifest.chargeLinesList.Count, Allocator.Persistent);
            foreach (var clld in chargeLineManifest.chargeLinesList)
            {
                var builder = new BlobBuilder(Allocator.Temp);
                ref var line = ref builder.ConstructRoot<NativeAnimationStream3Desc>();
                var frameCount = clld.lineStream3.stream.Length;
                line.frameCount = frameCount;
                var array = builder.Allocate(ref line.stream3, frameCount);
                var stream = clld.lineStream3.stream;
                for (var i = 0; i < frameCount; i++)
                {
                    array[i] = stream[i];
                }

                var streamRef = builder.CreateBlobAssetReference<NativeAnimationStream3Desc>(Allocator.Persistent);
                _stream3HashMap.Add((int)clld.chargeLineID, streamRef);
                builder.Dispose();
            }

            // Fetched from the default injection world, not from this system's World.
            animSystem = World.DefaultGameObjectInjectionWorld.GetOrCreateSystem<AnimatorSystem>();
            var manifest = Resources.Load<EnemyManifest>("Manifests/EnemyDataManifest");
            _animationHashMap =
                new NativeParallelHashMap<int, BlobAssetReference<AnimationDataDesc>>(manifest.list.Count,
                    Allocator.Persistent);
            foreach (var enemyData in manifest.list)
            {
                // Enemies without animation data are skipped, so no description is stored for
                // them.
                if (enemyData.animationData == null) continue;
                var aRef = animSystem.GetAnimationDataDescription(enemyData.enemyID);
                _animationHashMap.Add((int)enemyData.enemyID, aRef);
            }
        }

        /// <summary>
        /// Releases both persistent maps created in OnCreate.
        /// </summary>
        protected override void OnDestroy()
        {
            _stream3HashMap.Dispose();
            _animationHashMap.Dispose();
        }


        protected override void OnUpdate()
        {
            // Nothing runs until Resolve has set the position provider.
            if (!_resolved) return;

            // Most patterns use deltaTime; only the ground slam pattern is given smoothDeltaTime.
            var deltaTime = UnityEngine.Time.deltaTime;
            var smoothDeltaTime = UnityEngine.Time.smoothDeltaTime;
            // Hero position and forward are read on the main thread before scheduling; the job
            // reads the captured values.
            var targetPos = _positionProvider.TargetPosition3;
            var heroForward = _positionProvider.GetTargetForward();

            // The maps are copied into locals so the job lambda captures struct values rather than
            // fields of the system.
            var stream3HashMap = _stream3HashMap;
            var animationHashMap = _animationHashMap;
            Entities.ForEach((
                ref ChargeComponent charge,
                ref UnitMoveComponent uc,
                ref SeekTarget seekTarget,
                ref Translation trans,
                ref Rotation rots,
                ref FrameControlComponent frameControl,
                ref DisplayFrame df,
                ref AnimatorComponent animator
            ) =>
            {
                // Entities with neither flag are skipped; those with only one flag set also fall
                // through without changes.
                if (!uc.charging && !uc.chargeSystem) return;
                if (uc.charging && uc.chargeSystem)
                {
                    // Spring attack: if the animator has left all three spring states, both flags
                    // are cleared and the charge ends.
                    if (charge.chargePattern == UnitChargePattern.SpringAttack)
                    {
                        if (animator.currentState != (AnimStateID)SpecialAttackStateID.AtkSpringReady &&
                            animator.currentState != (AnimStateID)SpecialAttackStateID.AtkSpringJump &&
                            animator.currentState !=  (AnimStateID)SpecialAttackStateID.AtkSpringJumpBack)
                        {
                            uc.charging = false;
                            uc.chargeSystem = false;
                            return;
                        }


                        var chargeData = GetSpringAnimationData(ref animationHashMap, uc.enemyID);
                        var a = chargeData.c0;
                        var b = chargeData.c1;
                        var c = chargeData.c2;
                        var chargeForwardDistance = charge.chargeDistance.x;
                        var chargeBackDistance = charge.chargeDistance.y;
                        var centerTarget = charge.chargeTarget;
                        // Far end of the forward leg, chargeForwardDistance past chargeTarget
                        // along chargeDirection; the return leg measures against it.
                        var targetPos = (charge.chargeTarget + charge.chargeDirection * chargeForwardDistance);

                        if (df.Value >= a.x && df.Value <= a.y)
                        {
                            charge.chargeBehaviour = UnitChargeBehaviour.StartCharge;
                        }
                        else if (df.Value >= b.x && df.Value <= b.y)
                        {
                            charge.chargeBehaviour = UnitChargeBehaviour.ChargeForward;
                        }
                        else if (df.Value >= c.x && df.Value <= c.y)
                        {
                            // For springs the third window is a return leg rather than an end
                            // phase.
                            charge.chargeBehaviour = UnitChargeBehaviour.BackToPosition;
                        }

                        // No movement during the ready window.
                        if (charge.chargeBehaviour == UnitChargeBehaviour.StartCharge) return;

                        if (charge.chargeBehaviour == UnitChargeBehaviour.ChargeForward)
                        {
                            // Pushes forward until the unit is chargeForwardDistance from
                            // chargeTarget. The step scales with the curve's x, 1.25, the
                            // distance, speed, playback speed b.z and delta time. Example: 0.2 ×
                            // 1.25 × 4 × 3 × 1 × 0.02 = 0.06 units.
                            if (math.distance(centerTarget, trans.Value) >= chargeForwardDistance) return;
                            var r = ChargeLineSample(ref stream3HashMap, charge.chargeLineID, ref df, chargeForwardDistance,
                                b, true);
                            trans.Value += r.x * 1.25f * chargeForwardDistance * seekTarget.speed * b.z *
                                           charge.chargeDirection * deltaTime;
                        }

                        if (charge.chargeBehaviour == UnitChargeBehaviour.BackToPosition)
                        {
                            // Moves back against chargeDirection while the unit is nearer than
                            // chargeBackDistance to the far end, sampling the recovery window
                            // forwards and scaling by c.z.
                            if (math.distance(targetPos, trans.Value) >= chargeBackDistance) return;
                            var r = ChargeLineSample(ref stream3HashMap, charge.chargeLineID, ref df,
                                chargeForwardDistance, c, false);
                            trans.Value -= r.x * 1.25f * chargeForwardDistance * seekTarget.speed * c.z *
                                           charge.chargeDirection * deltaTime;
                        }
                    }
                    else if (charge.chargePattern == UnitChargePattern.PullAttack)
                    {
                    }
                    else if (charge.chargePattern == UnitChargePattern.StationaryAndRotate)
                    {
                        // parameters.x enables the turn when positive, w is the first frame and z
                        // the length in frames.
                        var distance = charge.parameters.x;
                        var beginFrame = charge.parameters.w;
                        var duration = charge.parameters.z;
                        if (distance > 0 && df.Value >= beginFrame && df.Value < beginFrame + duration)
                        {
                            // Fraction through the turn. Example: begin 10, duration 20, display
                            // frame 15 gives t = 0.25.
                            var t = (df.Value - beginFrame) / duration;
                            rots.Value = math.slerp(charge.currentQuaternion,
                                quaternion.LookRotation(charge.chargeDirection, math.up()), t);
                            if (charge.chargeBehaviour == UnitChargeBehaviour.SpawnProjectileBetweenInterval)
                            {
                                // Accumulates frames advanced, from track speed times fps times
                                // delta time. With rate 1, 30 fps and dt 1/30 this is one frame
                                // per update, so duration 20 and interval 0.25 trip after 5
                                // frames.
                                charge.additionalParameters.y +=
                                    frameControl.trackSpeeds[0] * frameControl.fps * deltaTime;
                                var spawnInterval = charge.additionalParameters.x;
                                if (charge.additionalParameters.y / duration >= spawnInterval && !charge.boolParameter)
                                {
                                    // The counter restarts and boolParameter is raised; it stays
                                    // raised until the turn window ends below.
                                    charge.additionalParameters.y = 0;
                                    charge.boolParameter = true;
                                }
                            }
                        }
                        else if (distance <= 0 || df.Value >= beginFrame + duration)
                        {
                            uc.charging = false;
                            uc.chargeSystem = false;
                            charge.boolParameter = false;
                        }
                    }
                    else if (charge.chargePattern == UnitChargePattern.FinalBoss)
                    {
                    }
                    else
                    {
                        // Other patterns need the Charge, Move or AtkJumpLand state; leaving them
                        // clears the flags.
                        if (animator.currentState != (AnimStateID)StandardStateID.Charge &&
                            animator.currentState != (AnimStateID)StandardStateID.Move &&
                            animator.currentState != (AnimStateID)(AttackStateID.AtkJumpLand))
                        {
                            uc.charging = false;
                            uc.chargeSystem = false;
                            return;
                        }


                        // One lookup serves whichever handler matches the pattern; at most one of
                        // the three checks can match.
                        var chargeData = GetChargeAnimationData(ref animationHashMap, uc.enemyID);
                        if (charge.chargePattern == UnitChargePattern.JumpAttack)
                        {
                            JumpAttackChargeHandler(
                                ref charge,
                                ref animator,
                                ref uc,
                                ref animationHashMap,
                                ref stream3HashMap,
                                ref df,
                                ref frameControl,
                                ref seekTarget,
                                ref trans,
                                ref rots,
                                deltaTime,
                                chargeData
                            );
                        }

                        if (charge.chargePattern == UnitChargePattern.SuicideForwardCharge)
                        {
                            SuicideChargeHandler(
                                ref charge,
                                ref animator,
                                ref uc,
                                ref animationHashMap,
                                ref stream3HashMap,
                                ref df,
                                ref frameControl,
                                ref seekTarget,
                                ref trans,
                                ref rots,
                                deltaTime,
                                targetPos,
                                chargeData
                            );
                        }

                        if (charge.chargePattern == UnitChargePattern.GroundSlampJump)
                        {
                            // Only this pattern gets the hero position and forward vector for
                            // aiming, plus smoothDeltaTime.
                            GroundSlamChargeHandler(
                                ref charge,
                                ref animator,
                                ref uc,
                                ref animationHashMap,
                                ref stream3HashMap,
                                ref df,
                                ref frameControl,
                                ref seekTarget,
                                targetPos,
                                heroForward,
                                ref trans,
                                ref rots,
                                smoothDeltaTime,
                                chargeData);
                        }
                    }

                    return;
                }
            }).ScheduleParallel();
        }
    }
}
