/*
 * Declares a contract that creates a health link from a total health, a position and a buff
 * domain, returning an int, and takes hits in batches as a NativeList of HealthLinkHit.
 */
using Unity.Collections;
using Unity.Mathematics;
using UnityEngine;

namespace NORDEVEX
{
    public interface ISharedLinkManager
    {
        void ProcessHealthLinkHits(NativeList<HealthLinkHit> hits);
        int CreateHealthLink(float totalHealth, float3 position, BuffDomainType buffDomainType,
            float buffDomainRadius);
    }
}
