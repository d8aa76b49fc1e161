using Unity.Entities;
using Unity.Physics;
using Unity.Transforms;

namespace NORDEVEX
{
    /// <summary>
    /// Lands the physics-thrown projectiles (the alchemy flask): when the body that a Physics-orbit
    /// projectile follows comes down to the floor (y 0, to a hundredth: a body resting on the floor
    /// collider stops a hair above it), the body stops there and the projectile's
    /// p2.x turns negative, which ProjectileSystem reports once as its ground hit
    /// (OnHitGroundPhysicsEvent).
    /// </summary>
    [UpdateBefore(typeof(ProjectileSystem))]
    public partial class ProjectileLandingSystem : SystemBase
    {
        protected override void OnUpdate()
        {
            var entityManager = EntityManager;
            Entities.ForEach((ref ProjectileComponent projectile, ref FollowerComponent follower) =>
            {
                var body = follower.entity;
                if (projectile.projectileOrbitType != ProjectileOrbitType.Physics || projectile.p2.x < 0f
                    || !entityManager.HasComponent<PhysicsVelocity>(body)) return;
                var translation = entityManager.GetComponentData<Translation>(body);
                if (translation.Value.y > 0.01f) return;

                translation.Value.y = 0f;
                entityManager.SetComponentData(body, translation);
                entityManager.SetComponentData(body, new PhysicsVelocity());
                if (entityManager.HasComponent<PhysicsGravityFactor>(body))
                    entityManager.SetComponentData(body, new PhysicsGravityFactor { Value = 0f });
                projectile.p2.x = -1f;
            }).WithoutBurst().Run();
        }
    }
}
