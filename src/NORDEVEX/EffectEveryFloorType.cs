/*
 * Per-floor effect kinds; MARK_ENEMY aliases MarkedEnemy (1).
 */
namespace NORDEVEX
{
    public enum EffectEveryFloorType
    {
        None = 0,
        MarkedEnemy = 1,
        MARK_ENEMY = MarkedEnemy,
    }
}
