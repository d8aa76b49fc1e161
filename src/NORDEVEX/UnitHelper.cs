namespace NORDEVEX
{
    /// <summary>
    /// Unit helpers, imported with `using static` by the component declarations.
    /// </summary>
    public static class UnitHelper
    {
    }
}
