/*
 * Lists five serializable slot groups with explicit values zero to four; None is zero, the enum
 * default.
 */
namespace DuloGames.UI
{
    [System.Serializable]
    public enum UIItemSlot_Group
    {
        None = 0,
        Inventory = 1,
        Dialog = 2,
        QuestLog = 3,
        Vendor = 4
    }
}
