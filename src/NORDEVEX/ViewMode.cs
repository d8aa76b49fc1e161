/*
 * Lists view modes; Default, Inventory and ArmoryRoom take values 0 to 2.
 */
namespace NORDEVEX
{
    public enum ViewMode
    {
        Default,
        Inventory,
        ArmoryRoom,
        /// <summary>
        /// Game and InGame both equal Default, value 0.
        /// </summary>
        Game = Default,
        InGame = Default
    }
}
