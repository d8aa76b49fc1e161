/*
 * Character actions: None (0, the default) or Dash.
 */
namespace NORDEVEX
{
    public enum CharacterActionID
    {
        None,
        Dash
    }
}
