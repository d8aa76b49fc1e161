/*
 * Block shape kinds; RectangleBoundary (0) is the default rather than None, and Square and Circle
 * alias the collider members.
 */
namespace NORDEVEX
{
    public enum BlockShape
    {
        RectangleBoundary,
        Circle_Collider,
        Rectangle_Collider,
        None,
        Square = Rectangle_Collider,
        Circle = Circle_Collider
    }
}
