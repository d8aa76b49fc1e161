/*
 * Thematic event kinds: None 0, the default, then three obstacle kinds.
 */
namespace NORDEVEX
{
    public enum ThematicEventType
    {
        None,
        Obstacles,
        RootObstacles,
        TrapObstacles
    }
}
