using Unity.Entities;

namespace NORDEVEX
{
    /// <summary>
    /// Marks the entity bound to a boss GameObject (SyncDataSystem filters on it).
    /// </summary>
    public struct BossTag : IComponentData
    {
    }
}
