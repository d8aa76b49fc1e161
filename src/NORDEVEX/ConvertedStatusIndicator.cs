/*
 * Runtime record that maps a status effect id to three entity prefabs: a normal one, a low-quality
 * one and an additional one.
 */
using Unity.Entities;

namespace NORDEVEX
{
    public struct ConvertedStatusIndicator
    {
        public StatusEffectID statusID;
        public Entity entityPrefab;
        public Entity entityPrefabLowQuality;
        public Entity additionalEntityPrefab;
    }
}
