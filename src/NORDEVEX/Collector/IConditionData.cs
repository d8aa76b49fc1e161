/*
 * Read-only view of an unlock condition: whether it is unlocked, the Condition and the item it
 * unlocks.
 */
namespace NORDEVEX.Collector
{
    public interface IConditionData
    {
        bool Unlocked { get; }
        Condition Condition { get; }
        UnlockableScriptableObject UnlockItem { get; }
    }
}
