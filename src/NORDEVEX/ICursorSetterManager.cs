/*
 * Contract that sets the cursor by preset or by CursorState, and locks or unlocks it.
 */
using UnityEngine;
namespace NORDEVEX
{
	public interface ICursorSetterManager
	{
		void SetCursorDefault();
		void SetCursorHand();
		void SetCursorHandGrab();
        void SetCursor(CursorState state);

        void LockCursor();
		void UnlockCursor();
	}
}
