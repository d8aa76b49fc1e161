using System;

namespace NORDEVEX
{
    /// <summary>
    /// Inspector hint: the field is an enum variant picked before the fields that depend on it.
    /// Has no effect at run time.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class VariantFirstSelectAttribute : Attribute
    {
    }
}
