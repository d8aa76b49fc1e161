/*
 * Game levels; Level1 is the only member, so it is also the default.
 */
namespace NORDEVEX
{
    public enum GameLevel
    {
        Level1
    }
}
