// Stand-in for Unity.Burst.BurstCompileAttribute (Burst package): a marker; code runs as plain C#.
using System;

namespace Unity.Burst
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Method | AttributeTargets.Assembly)]
    public class BurstCompileAttribute : Attribute { }
}
