/*
 * Rotates entities every frame according to per-entity spin settings in ECS components. When
 * SpinningSystem is created, it builds persistent blob curves from an animation stream manifest
 * and stores them in a hash map keyed by animation type. It frees them when destroyed. Its update
 * does nothing until Resolve has fetched the hero position provider. After that it schedules a
 * parallel job that applies one rotation pattern per entity, such as following the hero or
 * sampling a curve. SpinningYSystem separately sets an absolute yaw that grows with speed over
 * time.
 */
using System.Runtime.CompilerServices;
using DG.Tweening;
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Physics;
using Unity.Physics.Systems;
using Unity.Rendering;
using Unity.Transforms;
using UnityEngine;
using VContainer;
using Object = System.Object;
using quaternion = Unity.Mathematics.quaternion;
using Random = Unity.Mathematics.Random;

namespace NORDEVEX
{
    public class SpinningSystem : SystemBase, IDynamicResolveSystem
    {
        private IHeroPositionProvider _heroPositionProvider;
        private NativeParallelHashMap<int, BlobAssetReference<NativeAnimationStreamDesc>> _streamHashMap;
        private bool _resolved;

        public void UnResolve()
        {
            // Only the flag is cleared; the provider reference stays set, but OnUpdate stops
            // reading it.
            _resolved = false;
        }

        public void Resolve()
        {
            _heroPositionProvider = CoreLifetimeScope.SharedContainer.Resolve<IHeroPositionProvider>();
            _resolved = true;
        }

        protected override void OnDestroy()
        {
            // Each blob was created with Allocator.Persistent in OnCreate, so the blobs are
            // disposed before the map that holds them.
            foreach (var keyValue in _streamHashMap)
                keyValue.Value.Dispose();
            _streamHashMap.Dispose();
        }

        protected override void OnCreate()
        {
            var manifest = Resources.Load<AnimationStreamManifest>("Manifests/AnimationStreamManifest");
            _streamHashMap = new NativeParallelHashMap<int, BlobAssetReference<NativeAnimationStreamDesc>>(
                manifest.streamDescriptions.Count, Allocator.Persistent);
            foreach (var desc in manifest.v3RotationStreamDescriptions)
            {
                var builder = new BlobBuilder(Allocator.Temp);
                ref var root = ref builder.ConstructRoot<NativeAnimationStreamDesc>();
                root.speed = desc.speed;
                var streamCount = desc.scaleStream.stream.Length;
                root.frameCount = streamCount;
                // The blob array has the same length as the source stream, so every sample is
                // copied.
                var blobStreamArray = builder.Allocate(ref root.scaleStream, streamCount);
                var stream = desc.scaleStream.stream;
                for (var i = 0; i < streamCount; i++)
                    blobStreamArray[i] = stream[i];
                var aniDescBlob = builder.CreateBlobAssetReference<NativeAnimationStreamDesc>(Allocator.Persistent);
                // The key is the animation type as an int, which PlayAnimationStreamDesc looks up
                // through the component's easingType.
                _streamHashMap[(int) desc.animationType] = aniDescBlob;
                // The builder is only scratch space; the blob reference holds its own persistent
                // allocation.
                builder.Dispose();
            }
        }

        private static float PlayAnimationStreamDesc(
            ref NativeParallelHashMap<int, BlobAssetReference<NativeAnimationStreamDesc>> streamHashMap,
            ref SpinningComponent spinningComponent, float timer)
        {
            // For an unknown type, the component is switched to Continuous and the curve value is
            // 0, so the caller's rotation falls back to startRots.
            if (!streamHashMap.ContainsKey((int) spinningComponent.easingType))
            {
                spinningComponent.easingType = StreamAnimationType.Continuous;
                return 0;
            }

            return AnimationStreamDesc(ref streamHashMap[(int) spinningComponent.easingType].Value, timer);
        }

        private static float AnimationStreamDesc(ref NativeAnimationStreamDesc desc, float timer)
        {
            // Timer 0..1 maps onto frame indices. For example, with frameCount 5 and timer 0.6, t
            // is 2.4, so k0 is 2, k1 is 3, kt is 0.4, and the result is lerp(stream[2], stream[3],
            // 0.4).
            var t = math.clamp(math.remap(0, 1, 0, desc.frameCount - 1, timer), 0, desc.frameCount - 1);
            var k0 = math.max(0, (int) math.floor(t));
            var k1 = math.min(desc.frameCount - 1, k0 + 1);
            // At the last frame, k0 equals k1, so unlerp would divide by zero.
            var kt = k0 == k1 ? 0 : math.unlerp(k0, k1, t);
            var keyframe0 = desc.scaleStream[k0];
            var keyframe1 = desc.scaleStream[k1];
            return math.lerp(keyframe0, keyframe1, kt);
        }

        private static float AngleBetweenQuaternions(quaternion a, quaternion b)
        {
            var eps = 0.999999f;
            // The absolute value treats q and -q as the same rotation, and the clamp keeps acos in
            // its domain.
            var dp = math.min(math.abs(a.value.x * b.value.x + a.value.y * b.value.y + a.value.z * b.value.z + a.value.w * b.value.w), 1f);
            // For example, identity against a 90 degree yaw gives dp of about 0.7071 and acos of
            // 0.785 rad, which doubles to 90 degrees.
            return dp > eps ? 0 : math.acos(dp) * 2 * math.TODEGREES;
        }

        protected override void OnUpdate()
        {
            if (!_resolved)
                return;

            var dt = Time.DeltaTime;
            var heroPos = _heroPositionProvider.TargetPosition3;
            // The field is copied to a local because the ForEach lambda captures locals;
            // WithReadOnly lets parallel threads share it.
            var streamHashMap = _streamHashMap;
            Entities
                .WithReadOnly(streamHashMap)
                .ForEach((ref SpinningComponent spin, ref Rotation rots, ref Translation trans) =>
                {
                    if (spin.speed == 0)
                        return;

                    #region SpinSystem

                    if (spin.spinPattern == SpinPattern.Spin)
                    {
                        if (dt == 0)
                            return;
                        var lerpRot = quaternion.AxisAngle(spin.axis, spin.angle);
                        // Blends a fraction dt*speed of the way toward one extra step of angle
                        // (radians) about axis.
                        rots.Value = math.nlerp(rots.Value, math.mul(lerpRot, rots.Value), dt * spin.speed);
                    }
                    else if (spin.spinPattern == SpinPattern.SpinFollowHero)
                    {
                        // The hero's own height replaces the entity's, so the direction is
                        // horizontal and only yaw changes.
                        var dir = math.normalize(heroPos - new float3(trans.Value.x, heroPos.y, trans.Value.z));
                        rots.Value = math.nlerp(rots.Value, quaternion.LookRotation(dir, math.up()), spin.speed * dt);
                    }
                    else if (spin.spinPattern == SpinPattern.SpinAroundAngle)
                    {
                        // Angle is in degrees here. For example, with spinLeft and angle 45, the
                        // left target is startRots yawed 45 degrees and the right target 135
                        // degrees.
                        var angle = spin.spinLeft ? spin.angle : 360 - spin.angle;
                        var currRotsLeft = math.mul(quaternion.Euler(0, math.radians(angle), 0, math.RotationOrder.ZXY), spin.startRots);
                        var currRotsRight = math.mul(quaternion.Euler(0, math.radians(180 - angle), 0, math.RotationOrder.ZXY), spin.startRots);
                        var currRotsToStart = AngleBetweenQuaternions(spin.startRots, rots.Value);
                        var dotLeft = AngleBetweenQuaternions(currRotsLeft, rots.Value);
                        var dotRight = AngleBetweenQuaternions(currRotsRight, rots.Value);
                        spin.timer += dt;
                        // The direction only flips once the rotation is more than angle degrees
                        // from start and at least 3 seconds have passed since the last check
                        // reset.
                        if (currRotsToStart > spin.angle && spin.timer > 3)
                        {
                            spin.timer = 0;
                            if (spin.spinLeft && dotLeft < dotRight)
                            {
                                spin.spinLeft = false;
                                spin.spinRight = true;
                            }
                            else if (spin.spinRight && dotRight < dotLeft)
                            {
                                spin.spinRight = false;
                                spin.spinLeft = true;
                            }
                        }

                        // If neither flag is set, the rotation heads to the right target and never
                        // switches.
                        rots.Value = math.nlerp(rots.Value, spin.spinLeft ? currRotsLeft : currRotsRight, dt * spin.speed);
                    }
                    else if (spin.spinPattern == SpinPattern.LocalYAxis)
                    {
                        // Post-multiplying spins about the entity's own Y at 1000*speed degrees
                        // per second; for example, speed 0.36 gives 360 degrees per second.
                        rots.Value = math.mul(rots.Value, quaternion.RotateY(math.radians(1000 * spin.speed * dt)));
                    }
                    else if (spin.spinPattern == SpinPattern.LockSpin)
                    {
                    }
                    else if (spin.spinPattern == SpinPattern.RotateByDegrees)
                    {
                        var init = spin.startRots;
                        spin.timer -= dt;
                        if (spin.timer <= 0)
                            spin.timer = 0;
                        // The timer counts down from duration, so t rises from 0 to 1. For
                        // example, duration 2 and timer 0.5 give t = 0.75.
                        var t = 1 - (spin.timer / (spin.duration));
                        // May overwrite easingType through the ref, which is then written back to
                        // the component.
                        var yLerp = PlayAnimationStreamDesc(ref streamHashMap, ref spin, t);
                        var finalRot = spin.angle * yLerp;
                        rots.Value = math.mul(init, quaternion.Euler(0, math.radians(finalRot), 0));
                    }

                    #endregion SpinSystem
                }).ScheduleParallel();
        }
    }

    public class SpinningYSystem : SystemBase
    {
        protected override void OnUpdate()
        {
            var dt = Time.DeltaTime;

            Entities.ForEach((ref SpinningYComponent spin, ref Rotation rots) =>
            {
                if (spin.speed == 0)
                    return;
                spin.y += spin.speed * dt;
                // The rotation is set absolutely from the accumulated y (radians), replacing any
                // rotation set elsewhere.
                rots.Value = quaternion.RotateY(spin.y);
            }).ScheduleParallel();
        }
    }
}
