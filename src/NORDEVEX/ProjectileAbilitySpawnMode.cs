/*
 * Five projectile spawn modes, Default 0 through Scattered 4; an unset field holds Default.
 */
namespace NORDEVEX
{
    public enum ProjectileAbilitySpawnMode
    {
        Default,
        Arc,
        Melee,
        LaserBeam,
        Scattered
    }
}
