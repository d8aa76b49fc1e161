// Stand-in for the attributes of Unity.Entities (Unity Entities 0.51): system ordering, authoring and binding markers.
using System;

namespace Unity.Entities
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class UpdateInGroupAttribute : Attribute
    {
        public UpdateInGroupAttribute(Type groupType) { GroupType = groupType; }
        public Type GroupType { get; }
        public bool OrderFirst { get; set; }
        public bool OrderLast { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = true)]
    public sealed class UpdateBeforeAttribute : Attribute
    {
        public UpdateBeforeAttribute(Type systemType) { SystemType = systemType; }
        public Type SystemType { get; }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = true)]
    public sealed class UpdateAfterAttribute : Attribute
    {
        public UpdateAfterAttribute(Type systemType) { SystemType = systemType; }
        public Type SystemType { get; }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    public sealed class AlwaysUpdateSystemAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Assembly)]
    public sealed class DisableAutoCreationAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Struct | AttributeTargets.Class)]
    public sealed class GenerateAuthoringComponentAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Struct)]
    public sealed class InternalBufferCapacityAttribute : Attribute
    {
        public readonly int Capacity;
        public InternalBufferCapacityAttribute(int capacity) { Capacity = capacity; }
    }

    [AttributeUsage(AttributeTargets.Struct, AllowMultiple = true)]
    public sealed class WriteGroupAttribute : Attribute
    {
        public Type TargetType;
        public WriteGroupAttribute(Type targetType) { TargetType = targetType; }
    }

    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class EntityInQueryIndexAttribute : Attribute { }

    /// <summary>Names the component field an authoring field feeds (used by the editor's animation binding).</summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class RegisterBindingAttribute : Attribute
    {
        public Type ComponentType;
        public string ComponentFieldName;
        public bool Generated;
        public RegisterBindingAttribute(Type componentType, string componentFieldName) { ComponentType = componentType; ComponentFieldName = componentFieldName; }
        public RegisterBindingAttribute(Type componentType, string componentFieldName, bool generated) : this(componentType, componentFieldName) { Generated = generated; }
    }
}
