/*
 * Seven screen identifiers, from MainMenu (0) through ViewArmory (6).
 */
namespace NORDEVEX
{
    public enum ScreenID
    {
        MainMenu,
        CharacterSelect,
        DifficultySelect,
        Settings,
        Unlock,
        Credits,
        ViewArmory
    }
}
