namespace NORDEVEX
{
    /// <summary>
    /// The source of a runtime bonus in BonusPowerUpRuntimeManager. Sources compare by value, so
    /// a recomputed bonus replaces the entry of the same source.
    /// </summary>
    public abstract class BonusPowerUpRuntimeType
    {
    }
}
