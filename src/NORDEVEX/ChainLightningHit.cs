using Unity.Entities;

namespace NORDEVEX
{
    /// <summary>
    /// Records one chain-lightning hit: an id, the target entity and a lifetime.
    /// </summary>
    public struct ChainLightningHit
    {
        public int id;
        public Entity targetEntity;
        public float lifeTime;
    }
}
