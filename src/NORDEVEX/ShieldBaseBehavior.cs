using UnityEngine;

namespace NORDEVEX
{
    public abstract class ShieldBaseBehavior : MonoBehaviour
    {
        //Initializations 
        protected ItemPlayerBase weapon;

        //Called when: item is created, game started, game loaded...
        public virtual void Setup(ItemPlayerBase weaponPlayer)
        {
            // Setup subscribes to the weapon's begin action; ShutDown must use the same weapon, so
            // calling Setup twice without ShutDown doubles the handler.
            weapon = weaponPlayer;
            weapon.OnBeginAction += OnShieldBlock;
        }

        //Called when the weapon is blocked
        public virtual void OnShieldBlock()
        {

        }

        //Called when the weapon is put away
        public virtual void ShutDown()
        {
            // Unsubscribing needs weapon to have been set by Setup, otherwise this throws.
            weapon.OnBeginAction -= OnShieldBlock;
        }
    }
}
