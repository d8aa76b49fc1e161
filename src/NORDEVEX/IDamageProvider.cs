/*
 * Three read-write floats: damage, projectile damage and a damage modifier.
 */
namespace NORDEVEX
{
    public interface IDamageProvider
    {
        float Damage         { get; set; }
        float DamageProjectile { get; set; }
        float DamageMod      { get; set; }
    }
}
