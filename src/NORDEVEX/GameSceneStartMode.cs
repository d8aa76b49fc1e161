/*
 * Scene start modes; MainMenu (0) is the default.
 */
namespace NORDEVEX
{
    public enum GameSceneStartMode
    {
        MainMenu,
        StartArea,
        Gameplay
    }
}
