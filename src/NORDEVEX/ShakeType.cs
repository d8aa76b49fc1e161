/*
 * Byte-backed shake kinds: Normal, Heavy and Extreme take 0 to 2, the rest explicit values 9 to
 * 18, and Nope names NoShake, 9.
 */
namespace NORDEVEX
{
    public enum ShakeType : byte
    {
        Normal,
        Heavy,
        Extreme,
        NoShake = 9,
        Slam = 10,
        ShakeCharacter = 11,
        Generic = 12,
        ELECTRIFY = 13,
        SlashClosest = 14,
        Medium = 15,
        SMALL = 16,
        EnemyHit = 17,
        EnemyKilled = 18,
        Nope = NoShake
    }
}
