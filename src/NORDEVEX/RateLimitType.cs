/*
 * Rate limit scopes: TotalEnemies 0, the default, and AllEnemyIDInWave 1.
 */
namespace NORDEVEX
{
    public enum RateLimitType
    {
        TotalEnemies,
        AllEnemyIDInWave
    }
}
