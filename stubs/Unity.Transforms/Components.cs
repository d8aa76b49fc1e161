// Stand-in for the Unity.Transforms components (Unity Entities 0.51 transforms): TRS, LocalToWorld and the parent/child links.
using Unity.Entities;
using Unity.Mathematics;

namespace Unity.Transforms
{
    public struct Translation : IComponentData { public float3 Value; }
    public struct Rotation : IComponentData { public quaternion Value; }
    public struct Scale : IComponentData { public float Value; }
    public struct NonUniformScale : IComponentData { public float3 Value; }
    public struct CompositeScale : IComponentData { public float4x4 Value; }

    /// <summary>
    /// Unlike Unity's LocalToWorld, this stub gives no Forward or Rotation property.
    /// </summary>
    public struct LocalToWorld : IComponentData
    {
        public float4x4 Value;
        public float3 Right => Value.c0.xyz;
        public float3 Up => Value.c1.xyz;
        public float3 Position => Value.c3.xyz;
    }

    public struct LocalToParent : IComponentData { public float4x4 Value; }
    public struct Parent : IComponentData { public Entity Value; }

    [InternalBufferCapacity(8)]
    public struct Child : IBufferElementData { public Entity Value; }
}
