/*
 * Start-screen button kinds; None (0) is the default.
 */
namespace NORDEVEX.UI
{
    public enum StartingButtonType
    {
        None,
        CharacterClass,
        Weapon,
        Item,
        Difficulty
    }
}
