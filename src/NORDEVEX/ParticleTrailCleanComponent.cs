/*
 * Picks a trail clean mode; the byte-backed enum has explicit values 0 to 3.
 */
using Unity.Entities;

namespace NORDEVEX
{
    public struct ParticleTrailCleanComponent : IComponentData
    {
        public PartilceKeepTrailCleanMode cleanMode;
    }

    public enum PartilceKeepTrailCleanMode : byte
    {
        None = 0,
        Emission = 1,
        ColorOverLifeTime = 2,
        TrailColor = 3,
    }
}
