namespace NORDEVEX
{
    /// <summary>
    /// Chooses how rarity is compared or picked.
    /// </summary>
    public enum RaritySelector
    {
        Default,
        Inverted,
        GreaterOrEqual,
        Less
    }
}
