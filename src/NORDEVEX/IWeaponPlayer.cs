/*
 * Declares one operation, DisableWeapon, which takes no arguments and returns nothing.
 */
namespace NORDEVEX
{
    public interface IWeaponPlayer
    {
        void DisableWeapon();
    }
}
