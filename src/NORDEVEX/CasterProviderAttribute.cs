/*
 * Marks fields or constructors to be filled from a caster and stores a flag, true by default, in
 * IsRequire; the MeansImplicitUse tag stops tooling from reporting such fields as unused.
 */
using System;
using JetBrains.Annotations;

namespace NORDEVEX
{
    [MeansImplicitUse(ImplicitUseKindFlags.Access | ImplicitUseKindFlags.Assign | ImplicitUseKindFlags.InstantiatedNoFixedConstructorSignature)]
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Constructor)]
    public class CasterProviderAttribute : Attribute
    {
        public readonly bool IsRequire;
        
        public CasterProviderAttribute(bool isRequireLatest = true)
        {
            IsRequire = isRequireLatest;
        }
    }
}
