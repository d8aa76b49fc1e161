/*
 * Switches the software-rendered cursor between default, hand and grab textures. SetCursor ignores
 * requests while locked, forces the grab texture whenever the inventory reports a drag, and skips
 * the Cursor.SetCursor call when the state is unchanged; the drag handler is resolved only when
 * the core lifetime scope exists.
 */
using NORDEVEX;
using UnityEngine;
using UnityEngine.Events;
using VContainer;

namespace NORDEVEX
{
    [AutoContainerRegister]
    public class CursorSetter : MonoBehaviour, ICursorSetterManager
    {
        
        /// <summary>
        /// Used for the hand and grab textures only; the default texture uses the top-left corner
        /// (Vector2.zero).
        /// </summary>
        [SerializeField] private Vector2 cursorHotspot;
        [SerializeField] private Texture2D defaultCursor;
        [SerializeField] private Texture2D handCursor;
        [SerializeField] private Texture2D handGrabCursor;

        /// <summary>
        /// Last applied state, compared in SetCursor so the same texture is not set again.
        /// </summary>
        private CursorState _state;

        private IInventoryDragDropHandler _dragDropHandler;
        private bool _cursorLocked;

        void Start()
        {
            if (CoreLifetimeScope.Instance != null)
            {
                _dragDropHandler = CoreLifetimeScope.SharedContainer.Resolve<IInventoryDragDropHandler>();
            }
            
            SetCursorDefault();
        }

        public void SetCursorDefault()
        {
            SetCursor(CursorState.Default);
        }
        
        public void SetCursorHand()
        {
            SetCursor(CursorState.Hand);
        }

        public void SetCursorHandGrab()
        {
            SetCursor(CursorState.Grab);
        }

        public void SetCursor(CursorState state)
        {
            if (_cursorLocked)
            {
                return;
            }
            
            if (_dragDropHandler != null && _dragDropHandler.IsDragging)
            {
                state = CursorState.Grab;
            }
            
            if (_state == state) return;
            
            _state = state;
            switch (state)
            {
                case CursorState.Default:
                    Cursor.SetCursor(defaultCursor, Vector2.zero, CursorMode.ForceSoftware);
                    break;
                case CursorState.Hand:
                    Cursor.SetCursor(handCursor, cursorHotspot, CursorMode.ForceSoftware);

                    break;
                case CursorState.Grab:
                    Cursor.SetCursor(handGrabCursor, cursorHotspot, CursorMode.ForceSoftware);
                    break;
            }
        }

        /// <summary>
        /// While locked, every SetCursor call returns early, including the forced grab during a
        /// drag, so the current texture stays until UnlockCursor.
        /// </summary>
        public void LockCursor()
        {
            _cursorLocked = true;
        }

        public void UnlockCursor()
        {
            _cursorLocked = false;
        }
    }
}
