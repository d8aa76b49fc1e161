/*
 * Thirty-one timed statuses, from Stunned (0) through Motivated (30); an unset field reads as
 * Stunned.
 */
using NORDEVEX;
using Unity.Entities;

namespace NORDEVEX
{
    public enum TimedStatus
    {
        Stunned,
        Scared,
        Blinded,
        Cursed,
        Entangled,
        Mesmerized,
        Burned,
        Frost,
        OutOfExistence,
        Enraged,
        Bleed,
        Frenzied,
        MoraleHit,
        Grief,
        DefensiveForm,
        SpiritCursed,
        Poisoned,
        MermaidCursed,
        Hasten,
        Statis,
        Frozen,
        Quickened,
        Furioused,
        Tortured,
        Zealed,
        Drunken,
        Relaxed,
        Heightened,
        Charmed,
        Aroused,
        /// <summary>
        /// Add new statuses after Motivated. The values are implicit, so inserting one earlier
        /// renumbers every later member and any stored ints.
        /// </summary>
        Motivated,
    }
}
