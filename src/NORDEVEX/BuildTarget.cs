namespace NORDEVEX
{
    /// <summary>
    /// Inside NORDEVEX this type wins over any imported BuildTarget of the same name.
    /// </summary>
    public enum BuildTarget
    {
        Main,
        Demo,
        Standalone
    }
}
