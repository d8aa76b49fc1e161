using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using VContainer;

namespace NORDEVEX
{
    /// <summary>
    /// Moves the units toward the hero on the ground plane at their seek speed (scaled by their
    /// speed modifiers), turns them to face where they go, applies knockback, and keeps the units
    /// that hold a distance at that distance. Does nothing until Resolve has run.
    /// </summary>
    public partial class SeekTargetSystem : SystemBase, IDynamicResolveSystem
    {
        IHeroPositionProvider _positionProvider;
        bool _resolved;

        public void UnResolve()
        {
            _resolved = false;
        }

        public void Resolve()
        {
            _positionProvider = CoreLifetimeScope.SharedContainer.Resolve<IHeroPositionProvider>();
            _resolved = true;
        }

        protected override void OnUpdate()
        {
            if (!_resolved) return;
            var deltaTime = UnityEngine.Time.deltaTime;
            var heroPos = _positionProvider.TargetPosition3;
            Entities.ForEach((ref SeekTarget seek, ref UnitMoveComponent move, ref Translation translation, ref Rotation rotation) =>
            {
                var position = translation.Value;
                var target = seek.seekOtherTarget ? seek.seekLocation : heroPos;
                var toTarget = new float3(target.x - position.x, 0f, target.z - position.z);
                seek.distToHero = math.distance(heroPos.xz, position.xz);

                // Knockback pushes the unit and fades by its damping.
                if (move.knockbackForce > 0f)
                {
                    position += move.knockbackDirection * move.knockbackForce * deltaTime;
                    move.knockbackForce = math.max(0f, move.knockbackForce - math.max(move.knockbackDamping, 1f) * deltaTime * move.knockbackForce);
                    if (move.knockbackForce < 0.01f) move.knockbackForce = 0f;
                }

                if (move.die || move.isStationary || move.charging || move.eliteMoveSystem)
                {
                    translation.Value = position;
                    return;
                }

                if (seek.seekOtherTarget)
                {
                    seek.seekOtherTargetTimeout -= deltaTime;
                    if (seek.seekOtherTargetTimeout <= 0f || math.lengthsq(toTarget) < 0.01f) seek.seekOtherTarget = false;
                }

                var direction = math.normalizesafe(toTarget);
                if (seek.directionOffsetAngle != 0f && seek.distToHero > seek.directionOffsetDampingDistance)
                    direction = math.rotate(quaternion.RotateY(math.radians(seek.directionOffsetAngle)), direction);
                seek.currentDirection = direction;

                var speed = seek.speed;
                if (move.speedMod > 0f) speed *= move.speedMod;
                if (move.levelSpeedMod > 0f) speed *= move.levelSpeedMod;
                var step = speed * deltaTime;
                var hold = seek.keepDistanceBehavior != KeepDistanceBehavior.None && !seek.seekOtherTarget;
                if (hold)
                {
                    // Never step inside the kept distance; too close backs off.
                    var gap = seek.distToHero - seek.keepDistance;
                    step = math.clamp(gap, -step, step);
                }
                else
                {
                    step = math.min(step, math.length(toTarget));
                }
                position += direction * step;
                translation.Value = position;

                if (!move.lockRotation && math.lengthsq(direction) > 0f)
                {
                    var look = quaternion.LookRotationSafe(direction, math.up());
                    rotation.Value = seek.rotationSpeed > 0f
                        ? math.slerp(rotation.Value, look, math.saturate(seek.rotationSpeed * deltaTime))
                        : look;
                }
            }).ScheduleParallel();
        }
    }
}
