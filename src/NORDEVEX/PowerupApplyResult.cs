/*
 * Result of applying a power-up, reporting the change in maximum health.
 */
namespace NORDEVEX
{
    public struct PowerupApplyResult
    {
        public float maxHealthChange;
    }
}
