using Unity.Entities;

namespace NORDEVEX
{
    /// <summary>
    /// Unit clean-up: ages the units that handle their own lifetime, marks them dead when it runs
    /// out, and destroys the dead units (except those kept alive) at the end of the frame.
    /// </summary>
    public partial class UCCleanSystem : SystemBase
    {
        EndSimulationEntityCommandBufferSystem _endSimCmdBufferSystem;

        protected override void OnCreate()
        {
            _endSimCmdBufferSystem = World.GetOrCreateSystem<EndSimulationEntityCommandBufferSystem>();
        }

        protected override void OnUpdate()
        {
            var deltaTime = UnityEngine.Time.deltaTime;
            var ecb = _endSimCmdBufferSystem.CreateCommandBuffer().AsParallelWriter();
            Entities.ForEach((Entity entity, int entityInQueryIndex, ref UnitMoveComponent move) =>
            {
                if (move.hasLifetime)
                {
                    move.age += deltaTime;
                    if (move.age >= move.lifetime) move.die = true;
                }
                if (move.die && !move.keepAlive) ecb.DestroyEntity(entityInQueryIndex, entity);
            }).ScheduleParallel();
            _endSimCmdBufferSystem.AddJobHandleForProducer(Dependency);
        }
    }
}
