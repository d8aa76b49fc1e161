/*
 * Each frame after the fixed-step physics group, applies an impulse to every entity with velocity,
 * mass and an AddForceComponent, until that component's duration runs out.
 */
using Unity.Burst;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using Unity.Physics;
using Unity.Collections;

using Unity.Physics.Extensions;

namespace NORDEVEX
{
    /// <summary>
    /// Entity Physics System을 받고  AddForceComponent로 힘을 줄수 있는 시스템
    /// </summary>
    [UpdateAfter(typeof(FixedStepSimulationSystemGroup))]
    public partial class AddForceSystem : SystemBase
    {
        protected override void OnUpdate()
        {
            float deltaTime = Time.DeltaTime;

            Entities
            .ForEach((Entity en, ref PhysicsVelocity physicsVelocity, ref PhysicsMass physicsMass, ref AddForceComponent addForceData) =>
            {
                if (addForceData.duration <= 0f) return;

                // Impulse is direction times strength times frame time, e.g. vector (0,1,0), force
                // 10 and dt 0.02 give (0,0.2,0).
                var force = addForceData.forceVector * addForceData.force * deltaTime;
                physicsVelocity.ApplyLinearImpulse(physicsMass, force);

                // A duration of zero or less stops further pushes, but the component stays.
                addForceData.duration -= deltaTime;
           })
            .Run();
        }
    }
}
