/*
 * Serializable pair of a PowerUpStatID and the float scale recorded for it.
 */
using UnityEngine;

namespace NORDEVEX
{
    [System.Serializable]
    public struct AdditionalScaleTieredDamage
    {
        public PowerUpStatID additionalScaleID;
        public float additionalScale;
    }
}
