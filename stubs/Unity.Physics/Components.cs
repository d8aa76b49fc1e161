// Stand-in for the Unity.Physics body components (Unity Physics 0.51): velocity, mass, damping, gravity factor, collider, world index.
using Unity.Entities;
using Unity.Mathematics;

namespace Unity.Physics
{
    public struct PhysicsVelocity : IComponentData
    {
        public float3 Linear;
        public float3 Angular;
        public static readonly PhysicsVelocity Zero = new PhysicsVelocity();
    }

    public struct PhysicsMass : IComponentData
    {
        public float InverseMass;
        public float3 InverseInertia;
        public bool IsKinematic => math.all(new float4(InverseMass, InverseInertia) == float4.zero);

        public static PhysicsMass CreateKinematic() => new PhysicsMass();
        /// <summary>
        /// Takes only a mass, unlike Unity Physics: inertia equals the mass on each axis, and a
        /// mass of zero or less gives a kinematic body.
        /// </summary>
        public static PhysicsMass CreateDynamic(float mass) => new PhysicsMass { InverseMass = mass > 0f ? 1f / mass : 0f, InverseInertia = mass > 0f ? 1f / mass : 0f };
    }

    public struct PhysicsDamping : IComponentData
    {
        public float Linear;
        public float Angular;
    }

    public struct PhysicsGravityFactor : IComponentData { public float Value; }

    public unsafe struct PhysicsCollider : IComponentData
    {
        public BlobAssetReference<Collider> Value;
        public bool IsValid => Value.IsCreated;
        public Collider* ColliderPtr => (Collider*)Value.GetUnsafePtr();
    }

    public struct PhysicsWorldIndex : ISharedComponentData, System.IEquatable<PhysicsWorldIndex>
    {
        public uint Value;
        public PhysicsWorldIndex(uint worldIndex = 0) { Value = worldIndex; }
        public bool Equals(PhysicsWorldIndex other) => Value == other.Value;
        public override int GetHashCode() => (int)Value;
    }
}
