// Stand-in for Unity.Physics.Extensions (Unity Physics 0.51): the velocity helpers the game calls.
using Unity.Mathematics;

namespace Unity.Physics.Extensions
{
    public static class PhysicsComponentExtensions
    {
        public static void ApplyLinearImpulse(ref this PhysicsVelocity velocityData, in PhysicsMass massData, in float3 impulse) =>
            velocityData.Linear += impulse * massData.InverseMass;
    }
}
