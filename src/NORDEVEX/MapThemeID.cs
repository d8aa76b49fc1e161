namespace NORDEVEX
{
    /// <summary>
    /// Unity stores these as ints, so the explicit values must stay as they are.
    /// </summary>
    public enum MapThemeID
    {
        // NOTE: DO NOT CHANGE THE EXISTING VALUES
        Default = 0,
        Type_A = 1,
        Type_B = 2,
        Type_C= 3,
        Type_D = 4,
        Type_E = 5,
    }
}
