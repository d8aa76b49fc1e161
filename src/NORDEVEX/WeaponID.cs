/*
 * Weapon id enum whose only member is None, 0.
 */
namespace NORDEVEX
{
    public enum WeaponID
    {
        None
    }
}
