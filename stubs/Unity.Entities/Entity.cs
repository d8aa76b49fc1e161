// Stand-in for Unity.Entities.Entity and the component marker interfaces (Unity Entities 0.51).
using System;

namespace Unity.Entities
{
    public struct Entity : IEquatable<Entity>, IComparable<Entity>
    {
        public int Index;
        public int Version;
        public static Entity Null => default;
        public static bool operator ==(Entity a, Entity b) => a.Index == b.Index && a.Version == b.Version;
        public static bool operator !=(Entity a, Entity b) => !(a == b);
        public bool Equals(Entity other) => this == other;
        public override bool Equals(object obj) => obj is Entity e && this == e;
        public override int GetHashCode() => Index * 397 ^ Version;
        public int CompareTo(Entity other) => Index - other.Index;
        public override string ToString() => this == Null ? "Entity.Null" : $"Entity({Index}:{Version})";
    }

    public interface IComponentData { }
    public interface IBufferElementData { }
    public interface ISharedComponentData { }

    /// <summary>Tag of prefab entities: queries skip them, Instantiate removes it.</summary>
    public struct Prefab : IComponentData { }
    /// <summary>Tag of disabled entities: queries skip them.</summary>
    public struct Disabled : IComponentData { }

    [InternalBufferCapacity(8)]
    public struct LinkedEntityGroup : IBufferElementData
    {
        public Entity Value;
        public static implicit operator LinkedEntityGroup(Entity e) => new LinkedEntityGroup { Value = e };
    }

    /// <summary>Only named by using-aliases in the game.</summary>
    public struct Hash128 { }
}
