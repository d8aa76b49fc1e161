namespace NORDEVEX
{
    /// <summary>
    /// Undefined is 0, so an unset cursor reads as Undefined, not Default.
    /// </summary>
    // Grab/GRAB is the hand-grab cursor (HandDrab), Hover the hand over an item, Normal the default cursor.
    public enum CursorState
    {
        Undefined,
        Default,
        Hand,
        HandDrab,
        Grab = HandDrab,
        GRAB = HandDrab,
        Hover = Hand,
        Normal = Default
    }
}
