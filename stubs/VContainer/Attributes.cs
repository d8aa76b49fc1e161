// Stand-in for VContainer's InjectAttribute, Lifetime and VContainerException (VContainer package).
using System;

namespace VContainer
{
    [AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field)]
    public class InjectAttribute : Attribute { }

    public enum Lifetime { Transient, Singleton, Scoped }

    public class VContainerException : Exception
    {
        public readonly Type InvalidType;
        public VContainerException(Type invalidType, string message) : base(message) { InvalidType = invalidType; }
    }
}
