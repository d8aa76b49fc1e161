namespace NORDEVEX
{
    /// <summary>
    /// Undefined is 0, so an unset cursor reads as Undefined, not Default.
    /// </summary>
    public enum CursorState
    {
        Undefined,
        Default,
        Hand,
        HandDrab
    }
}
