/*
 * Serializable secondary damage settings; itemTag is still serialized but hidden in the inspector
 * by HideInInspector.
 */
using System;

namespace NORDEVEX
{
   
    [Serializable]
    public struct DynamicSecondaryDamageData
    {
        [UnityEngine.HideInInspector]public ItemTag itemTag;
        public ImpactType impactType;
        public DynamicPowerUpResolver dynamicPowerUpResolver;

    }
}
