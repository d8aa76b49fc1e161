/*
 * Five object tags; an unset field holds Other (0).
 */
namespace NORDEVEX
{
    public enum SSObjectTag
    {
        Other,
        Indicator,
        Impact,
        Projectile,
        DamageHeroArea
    }
}
