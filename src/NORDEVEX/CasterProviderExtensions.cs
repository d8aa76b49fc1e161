using System;
using System.Reflection;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// Fills the [CasterProvider] fields of an object from a caster: the caster itself when it
    /// implements the field's type, otherwise what its GetExternalProvider gives for that type.
    /// </summary>
    public static class CasterProviderExtensions
    {
        private const BindingFlags FieldFlags =
            BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        public static void InjectCasterProviderFrom(this object target, ICaster caster)
        {
            if (target == null || caster == null) return;
            // Private fields of base classes are only listed by their own type, so the whole
            // hierarchy is walked.
            for (var type = target.GetType(); type != null && type != typeof(object); type = type.BaseType)
            {
                foreach (var field in type.GetFields(FieldFlags))
                {
                    var attribute = field.GetCustomAttribute<CasterProviderAttribute>();
                    if (attribute == null) continue;

                    var provider = field.FieldType.IsInstanceOfType(caster)
                        ? caster
                        : caster.GetExternalProvider(field.FieldType);
                    if (provider == null || !field.FieldType.IsInstanceOfType(provider))
                    {
                        if (attribute.IsRequire)
                        {
                            Debug.LogError($"{target.GetType().Name}.{field.Name}: caster {caster} provides no {field.FieldType.Name}");
                        }
                        continue;
                    }
                    field.SetValue(target, provider);
                }
            }
        }
    }
}
