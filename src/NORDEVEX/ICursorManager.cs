/*
 * Contract holding the game control state, with a lock toggle and flags for character
 * initialization and in-game UI.
 */
using UnityEngine;

namespace NORDEVEX
{
    public interface ICursorManager
    {
        ControlState GameControlState { get; set; }
        bool IsLockGameControlState { get; }
        void LockGameControlState(bool isLock);
        
        bool IsCharacterInitialized { get; set; }
        
        bool UseUIGame { get; set; }
    }
}
