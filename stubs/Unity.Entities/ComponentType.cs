// Stand-in for Unity.Entities.ComponentType, ComponentTypes, EntityQueryDesc and EntityQueryOptions (Unity Entities 0.51).
using System;

namespace Unity.Entities
{
    public struct ComponentType : IEquatable<ComponentType>
    {
        public enum AccessMode { ReadWrite, ReadOnly, Exclude }
        internal Type Type;
        public AccessMode AccessModeType;

        public ComponentType(Type type, AccessMode accessModeType = AccessMode.ReadWrite) { Type = type; AccessModeType = accessModeType; }
        public static ComponentType ReadWrite<T>() => new ComponentType(typeof(T));
        public static ComponentType ReadWrite(Type type) => new ComponentType(type);
        public static ComponentType ReadOnly<T>() => new ComponentType(typeof(T), AccessMode.ReadOnly);
        public static ComponentType ReadOnly(Type type) => new ComponentType(type, AccessMode.ReadOnly);
        public static ComponentType Exclude<T>() => new ComponentType(typeof(T), AccessMode.Exclude);
        public static ComponentType Exclude(Type type) => new ComponentType(type, AccessMode.Exclude);
        public static implicit operator ComponentType(Type type) => new ComponentType(type);
        public bool Equals(ComponentType other) => Type == other.Type && AccessModeType == other.AccessModeType;
        public override bool Equals(object obj) => obj is ComponentType c && Equals(c);
        public override int GetHashCode() => Type?.GetHashCode() ?? 0;
        public override string ToString() => Type?.Name ?? "None";
    }

    /// <summary>
    /// Unity's ComponentTypes keeps its type indices sorted, so GetComponentType(i) there follows
    /// type order; this stub keeps the types in the order the constructor was given them.
    /// </summary>
    public readonly struct ComponentTypes
    {
        readonly ComponentType[] types;
        public ComponentTypes(ComponentType a) { types = new[] { a }; }
        public ComponentTypes(ComponentType a, ComponentType b) { types = new[] { a, b }; }
        public ComponentTypes(ComponentType a, ComponentType b, ComponentType c) { types = new[] { a, b, c }; }
        public ComponentTypes(ComponentType a, ComponentType b, ComponentType c, ComponentType d) { types = new[] { a, b, c, d }; }
        public ComponentTypes(ComponentType[] componentType) { types = (ComponentType[])componentType.Clone(); }
        public int Length => types?.Length ?? 0;
        public ComponentType GetComponentType(int index) => types[index];
    }

    [Flags]
    public enum EntityQueryOptions
    {
        Default = 0,
        IncludePrefab = 1,
        IncludeDisabled = 2,
        FilterWriteGroup = 4,
        IgnoreComponentEnabledState = 8,
    }

    public class EntityQueryDesc
    {
        public ComponentType[] Any = Array.Empty<ComponentType>();
        public ComponentType[] None = Array.Empty<ComponentType>();
        public ComponentType[] All = Array.Empty<ComponentType>();
        public EntityQueryOptions Options = EntityQueryOptions.Default;
    }
}
