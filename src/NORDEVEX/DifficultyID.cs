namespace NORDEVEX
{
    /// <summary>
    /// Each tier's value equals its number, 0 to 9, so a cast to int gives the tier directly.
    /// </summary>
    // EASY is the lowest tier (Tier0) and Nightmare the highest (Tier9): callers step and compare these by value.
    public enum DifficultyID
    {
        Tier0 = 0,
        Tier1 = 1,
        Tier2 = 2,
        Tier3 = 3,
        Tier4 = 4,
        Tier5 = 5,
        Tier6 = 6,
        Tier7 = 7,
        Tier8 = 8,
        Tier9 = 9,
        EASY = Tier0,
        Nightmare = Tier9,
    }
}
