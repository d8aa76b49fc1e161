namespace NORDEVEX
{
    /// <summary>
    /// A byte enum. NoShake is 9, so values 3..8 are unnamed.
    /// </summary>
    public enum ShakeType : byte
    {
        Normal,
        Heavy,
        Extreme,
        NoShake = 9
    }
}
