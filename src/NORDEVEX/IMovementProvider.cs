/*
 * Seek speed get and set, knockback removal, a charge toggle, and invulnerable and untargetable
 * flags.
 */
namespace NORDEVEX
{
    public interface IMovementProvider
    {
        float GetSeekSpeed();
        void  SetSeekSpeed(float speed);
        void  RemoveKnockBackForce();
        void  SetCharge(bool stopMove);
        void  SetInvulnerable(bool status);
        void  SetUntargetable(bool status);
    }
}
