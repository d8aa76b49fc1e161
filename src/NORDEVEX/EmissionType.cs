namespace NORDEVEX
{
    /// <summary>
    /// How HeroDecal drives its emission once shown: off, full at once, faded in over its
    /// duration, or pulsing between its two pulse values.
    /// </summary>
    public enum EmissionType
    {
        None,
        Immediately,
        FadeIn,
        Pulsing
    }
}
