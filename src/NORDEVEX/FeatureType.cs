/*
 * Feature kinds numbered 0..2; DecalProjector is the default.
 */
using Unity.Entities;

namespace NORDEVEX
{
    public enum FeatureType
    {
        DecalProjector=0,
        DecalPass = 1,
        Other = 2,
    }
}
