/*
 * Plain serializable bounce settings: four public fields, no methods, none initialized.
 */
using System;

namespace NORDEVEX
{
    [Serializable]
    public class BounceConfiguration
    {
        public BouncePolicy bouncePolicy;
        public bool useWeaponDataBounces;
        public int intrinsicBounces;
        public float damageReduction;
    }
}
