/*
 * Character sound slots; Walk is 0, the default.
 */
namespace NORDEVEX
{
    public enum CharacterSoundID
    {
        Walk,
        Dash,
        Die
    }
}
