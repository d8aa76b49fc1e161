using System;

namespace NORDEVEX
{
    /// <summary>
    /// A value for one difficulty tier (Skill.GetTieredValue picks the entry of the tier, else the
    /// highest tier below it).
    /// </summary>
    [Serializable]
    public struct DValue<T>
    {
        public int tier;
        public T value;
    }
}
