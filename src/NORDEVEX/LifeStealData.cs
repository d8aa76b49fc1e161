using System;

namespace NORDEVEX
{
    /// <summary>
    /// One life-steal source hit this frame: the instance id of the item whose attack landed.
    /// </summary>
    public struct LifeStealData : IEquatable<LifeStealData>
    {
        public int instanceID;

        public bool Equals(LifeStealData other) => instanceID == other.instanceID;
        public override int GetHashCode() => instanceID;
    }
}
