/*
 * Enemy meta types and enemy types, both numbered by declaration order from 0, so Melee and
 * Monster are the defaults.
 */
namespace NORDEVEX
{
    public enum EnemyMetaType
    {
        Melee,
        Projectile,
        Dash,
        Special,
        Dummy,
        Throne,
        Vessel,
        Weaver
    }

    public enum EnemyType
    {
        Monster,
        Animal,
        Brute,
        Flying,
        Spectral,
        Magic,
        Divine
    }
}
