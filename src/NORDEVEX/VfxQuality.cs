namespace NORDEVEX
{
    /// <summary>
    /// Two VFX quality levels: Low (0), the default, and High (1).
    /// </summary>
    public enum VfxQuality
    {
        Low,
        High,
    }
}
