/*
 * Two per-second rates, for damage and speed, kept internal to this assembly.
 */
namespace NORDEVEX
{
    /// <summary>Handle winter's berserk</summary>
    internal struct BerserkBonus
    {
        public float damageIncreasePerSec;
        public float speedIncreasePerSec;
    }
}
