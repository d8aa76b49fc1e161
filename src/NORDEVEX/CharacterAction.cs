using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// An action of the character with a cooldown. CharacterManager injects it and calls Setup
    /// once, Activate on input when it is activable, completed and not in cooldown, Reload at each
    /// level and Shutdown at the end.
    /// </summary>
    public abstract class CharacterAction : MonoBehaviour
    {
        public CharacterActionID ActionID { get; set; }

        public abstract void Setup();
        public abstract bool IsActivable();
        public abstract bool IsCompleted();
        public abstract bool IsInCooldown();
        public abstract void Activate();
        /// <summary>
        /// Ends the cooldown of the uses the type picks; false when none was in cooldown.
        /// </summary>
        public abstract bool RefundCooldown(RefundActionType refundActionType);
        public abstract void Reload();
        public abstract void Shutdown();
    }
}
