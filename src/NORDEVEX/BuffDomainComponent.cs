using Unity.Entities;

namespace NORDEVEX
{
    /// <summary>
    /// Gives a buff area its BuffDomainType and a radius.
    /// </summary>
    public struct BuffDomainComponent : IComponentData
    {
        public BuffDomainType   buffType;
        public float            radius;
    }
}
