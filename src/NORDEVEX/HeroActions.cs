/*
 * Hero action kinds, running from None (0) to StatueSeal (4).
 */
namespace NORDEVEX
{
    public enum HeroActions
    {
        None,
        SwapCharacter,
        Monolith,
        Statue,
        StatueSeal,
    }
}
