namespace NORDEVEX
{
    public enum ViewMode
    {
        Default,
        Inventory,
        ArmoryRoom
    }
}
