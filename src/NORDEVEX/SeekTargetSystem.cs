using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using VContainer;

namespace NORDEVEX
{
    /// <summary>
    /// Moves the units toward the hero on the ground plane at their seek speed (scaled by their
    /// speed modifiers), turns them to face where they go, applies knockback, and keeps the units
    /// that hold a distance at that distance. A unit that seeks the hero stops at its hitDistance
    /// from him, and one inside it is pushed back out at stSystem_heroPushBackSpeedMod times its
    /// speed (pushed). Units keep their avoidanceDistance from each other: each frame every unit's
    /// snapshot (CellData) goes into a grid of cells, and a unit overlapping its neighbours
    /// (collide) steers away from them along avoidanceDirection, smoothed at avoidanceSmoothSpeed,
    /// at its avoidanceSpeed scaled by bossAvoidanceModifier or regularAvoidanceModifier; a
    /// colliding regular unit seeks at regularCollideSpeedModifier of its speed, and a charging
    /// neighbour pushes it along its charge by its pushingForce (pushed). Does nothing until
    /// Resolve has run.
    /// </summary>
    public partial class SeekTargetSystem : SystemBase, IDynamicResolveSystem
    {
        IHeroPositionProvider _positionProvider;
        GameConfig _gameConfig;
        bool _resolved;
        EntityQuery _unitQuery;

        public void UnResolve()
        {
            _resolved = false;
        }

        public void Resolve()
        {
            _positionProvider = CoreLifetimeScope.SharedContainer.Resolve<IHeroPositionProvider>();
            _gameConfig = CoreLifetimeScope.SharedContainer.Resolve<IGameStateProvider>().GameConfig;
            _resolved = true;
        }

        protected override void OnCreate()
        {
            _unitQuery = GetEntityQuery(typeof(UnitMoveComponent), typeof(Translation));
        }

        static int2 Cell(float3 position, float cellSize)
        {
            return (int2)math.floor(position.xz / cellSize);
        }

        static int CellKey(int2 cell)
        {
            return cell.x * 73856093 ^ cell.y * 19349663;
        }

        protected override void OnUpdate()
        {
            if (!_resolved) return;
            var deltaTime = UnityEngine.Time.deltaTime;
            var heroPos = _positionProvider.TargetPosition3;
            var heroPushBackSpeedMod = _gameConfig.stSystem_heroPushBackSpeedMod;
            var avoidanceSmoothSpeed = _gameConfig.avoidanceSmoothSpeed;
            var bossAvoidanceModifier = _gameConfig.bossAvoidanceModifier;
            var regularAvoidanceModifier = _gameConfig.regularAvoidanceModifier;
            var regularCollideSpeedModifier = _gameConfig.regularCollideSpeedModifier;

            // The cells are as wide as the largest avoidance diameter, so every unit a unit can
            // overlap lies in its own cell or one of the eight around it.
            var cells = new NativeParallelMultiHashMap<int, CellData>(math.max(1, _unitQuery.CalculateEntityCount()), Allocator.TempJob);
            var maxAvoidance = 0f;
            Entities.ForEach((ref UnitMoveComponent move) =>
            {
                if (!move.die) maxAvoidance = math.max(maxAvoidance, move.avoidanceDistance);
            }).WithoutBurst().Run();
            var cellSize = math.max(1f, maxAvoidance * 2f);
            var cellWriter = cells.AsParallelWriter();
            Entities.ForEach((Entity entity, ref UnitMoveComponent move, ref Translation translation) =>
            {
                if (move.die || move.avoidanceDistance <= 0f && move.pushingForce <= 0f) return;
                cellWriter.Add(CellKey(Cell(translation.Value, cellSize)), new CellData
                {
                    entity = entity, position = translation.Value, avoidanceDistance = move.avoidanceDistance,
                    stationary = move.isStationary, charging = move.charging, pushingForce = move.pushingForce,
                    chargeDir = move.chargeDirection
                });
            }).ScheduleParallel();

            Entities.WithReadOnly(cells).ForEach((Entity entity, ref SeekTarget seek, ref UnitMoveComponent move, ref Translation translation, ref Rotation rotation) =>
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

                // Neighbours closer than both avoidance distances push the unit away, the more the
                // deeper they overlap; a charging neighbour pushes it along its charge.
                var push = float3.zero;
                move.collide = false;
                move.pushed = false;
                var home = Cell(position, cellSize);
                for (var x = -1; x <= 1; x++)
                for (var z = -1; z <= 1; z++)
                {
                    if (!cells.TryGetFirstValue(CellKey(home + new int2(x, z)), out var other, out var it)) continue;
                    do
                    {
                        if (other.entity == entity) continue;
                        var away = new float3(position.x - other.position.x, 0f, position.z - other.position.z);
                        var distance = math.length(away);
                        var reach = move.avoidanceDistance + other.avoidanceDistance;
                        if (distance >= reach) continue;
                        if (other.charging && other.pushingForce > 0f)
                        {
                            position += other.chargeDir * other.pushingForce * deltaTime;
                            move.pushed = true;
                        }
                        if (move.avoidanceDistance <= 0f) continue;
                        move.collide = true;
                        push += math.normalizesafe(away, math.right()) * (1f - distance / reach);
                    } while (cells.TryGetNextValue(out other, ref it));
                }
                move.avoidanceDirection = math.lerp(move.avoidanceDirection, push, math.saturate(avoidanceSmoothSpeed * deltaTime));
                var avoidanceModifier = move.isBoss ? bossAvoidanceModifier : regularAvoidanceModifier;
                position += move.avoidanceDirection * move.avoidanceSpeed * avoidanceModifier * deltaTime;

                if (seek.seekOtherTarget)
                {
                    seek.seekOtherTargetTimeout -= deltaTime;
                    if (seek.seekOtherTargetTimeout <= 0f || math.lengthsq(toTarget) < 0.01f) seek.seekOtherTarget = false;
                }

                // A unit standing on its target takes it to lie the way it faces.
                var direction = math.normalizesafe(toTarget, math.mul(rotation.Value, math.forward()));
                if (seek.directionOffsetAngle != 0f && seek.distToHero > seek.directionOffsetDampingDistance)
                    direction = math.rotate(quaternion.RotateY(math.radians(seek.directionOffsetAngle)), direction);
                seek.currentDirection = direction;

                var speed = seek.speed;
                if (move.speedMod > 0f) speed *= move.speedMod;
                if (move.levelSpeedMod > 0f) speed *= move.levelSpeedMod;
                if (move.collide && !move.isBoss) speed *= regularCollideSpeedModifier;
                var step = speed * deltaTime;
                var hold = seek.keepDistanceBehavior != KeepDistanceBehavior.None && !seek.seekOtherTarget;
                if (hold)
                {
                    // Never step inside the kept distance; too close backs off.
                    var gap = seek.distToHero - seek.keepDistance;
                    step = math.clamp(gap, -step, step);
                }
                else if (!seek.seekOtherTarget)
                {
                    // The hero is approached up to the hit distance; inside it the unit is pushed
                    // back out.
                    var gap = seek.distToHero - move.hitDistance;
                    if (gap < 0f) move.pushed = true;
                    step = math.clamp(gap, -step * heroPushBackSpeedMod, step);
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
            Dependency.Complete();
            cells.Dispose();
        }
    }
}
