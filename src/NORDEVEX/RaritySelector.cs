namespace NORDEVEX
{
    /// <summary>
    /// Chooses how rarity is compared or picked.
    /// </summary>
    // Eq is the default exact match and NEq its inverse; GEq and Least are GreaterOrEqual and Less.
    public enum RaritySelector
    {
        Default,
        Inverted,
        GreaterOrEqual,
        Less,
        Eq = Default,
        NEq = Inverted,
        GEq = GreaterOrEqual,
        Least = Less
    }
}
