/*
 * Five slot states; a new field defaults to Free (0).
 */
namespace NORDEVEX
{
    public enum SlotState
    {
        Free,
        Used,
        Locked,
        TemporaryHighlight,
        ArmoryItemUnlocked
    }
}
