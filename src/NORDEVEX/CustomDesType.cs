/*
 * Custom description kinds; FireDamage (0) is the default.
 */
namespace NORDEVEX
{
    public enum CustomDesType
    {
        FireDamage,
        IceDamage
    }
}
