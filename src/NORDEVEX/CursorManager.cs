/*
 * Tracks whether the player is on mouse, keyboard or gamepad and shows or hides the system cursor
 * to match. Each frame, after early exits for some UI and gameplay states, an inventory drag or a
 * locked control state, a keyboard or gamepad press while on mouse switches to that device and
 * hides the cursor. Moving the mouse more than 2 pixels from the last recorded position switches
 * back and shows it. Hiding waits m_Delay real seconds in a coroutine that showing cancels, and
 * losing application focus forces mouse mode with the cursor visible.
 */
using System.Collections;
using System.Collections.Generic;
using NORDEVEX;
using NORDEVEX.FSM;
using NORDEVEX.UI;
using Cinemachine;
using Rewired;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using UnityEngine;
using UnityEngine.Events;
using VContainer;

namespace NORDEVEX
{
    public class CursorManager : MonoBehaviour, ICursorManager
    {
        [Tooltip("How long of a delay to expect before showing the tooltip.")]
        [SerializeField]
        [Range(0, 10)]
        private float m_Delay = 0.5f;

        private ControlState state;
        private Vector2 lastMousePosition;
        private bool isUsingMouse = true;
        /// <summary>
        /// Visibility this class last applied, so repeated hide or show requests skip redundant
        /// work.
        /// </summary>
        private bool _isShowingCursor = true;
        private bool isLockGameControlState = false;
        private bool isCharacterInitialized = false;
        private bool useUIGame = false;
        private IInventoryDragDropHandler inventoryDragDropHandler;

        public ControlState GameControlState
        {
            set => state = value;
            get => state;
        }

        public bool IsCharacterInitialized
        {
            get => isCharacterInitialized;
            set => isCharacterInitialized = value;
        }

        public bool UseUIGame
        {
            get => useUIGame;
            set => useUIGame = value;
        }

        public bool IsUsingMouse => this.isUsingMouse;

        public bool IsLockGameControlState => this.isLockGameControlState;

        void Start()
        {
            state = ControlState.Mouse;
            inventoryDragDropHandler = CoreLifetimeScope.SharedContainer.Resolve<IInventoryDragDropHandler>();
        }
        
        public void UpdateState(bool isVisible, ControlState newState)
        {
            if (isVisible)
                ShowCursor();
            else
                HideCursor();

            state = newState;
        }

        void OnApplicationFocus(bool focus)
        {
            if (!focus)
            {
                state = ControlState.Mouse;
                Cursor.visible = true;
            }
        }

        /// <summary>
        /// Locking also pins the cursor with CursorLockMode.Locked and hides it at once without the
        /// delay; unlocking frees it but does not show it again.
        /// </summary>
        public void LockGameControlState(bool isLock)
        {
            isLockGameControlState = isLock;         
            Cursor.lockState = isLock ? CursorLockMode.Locked : CursorLockMode.None;
            InternalHideCursor();
        }

        void Update()
        {
            if (TAGameManager.Instance.CurrentMasterGameState == MasterGameState.UIGame)
            {
                // In the UI master state nothing changes while the state machine is in None or the
                // gameplay tutorial.
                if (GameStateMachine.Instance.CurrentStateID == StateID.None ||
                    GameStateMachine.Instance.CurrentStateID == StateID.GameplayTutorial)
                {
                    return;
                }
            }

            // In the main game, once the character is initialized, cursor handling runs only in
            // gameplay unless UseUIGame is set.
            if (TAGameManager.Instance.CurrentMasterGameState == MasterGameState.MainGame && isCharacterInitialized &&
                !GameStateMachine.Instance.IsState(StateID.Gameplay) && !useUIGame)
            {
                return;
            }

            if (inventoryDragDropHandler.IsDragging)
            {
                return;
            }
            // While locked, the recorded position follows the pointer, so movement during the lock
            // does not count as movement after unlocking.
            if (isLockGameControlState)
            {
                lastMousePosition = Input.mousePosition;
                return;
            }
            
            if (state == ControlState.Mouse)
            {
                if (Input.anyKeyDown || UIGetInputRewired.Instance.GetAnyButton() || UIGetInputRewired.Instance.GetAnyNegativeButton())
                {
                    // Mouse clicks also set anyKeyDown, so they are filtered out here and clicking
                    // never leaves mouse mode; StopInput blocks the switch too.
                    if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1) || Input.GetMouseButtonDown(2) ||
                        UIGetInputRewired.Instance.StopInput)
                    {
                        return;
                    }
                    isUsingMouse = false;
                    // Recording the position here gives the 2-pixel movement test below a fresh
                    // baseline, so the switch is not undone straight away.
                    lastMousePosition = Input.mousePosition;
                }

                // The switch needs both a non-mouse press (isUsingMouse false) and Rewired
                // reporting a joystick or keyboard as last active; any other controller type
                // leaves the state on mouse.
                if (UIGetInputRewired.Instance.LastActiveControllerType() ==
                    ControllerType.Joystick && !isUsingMouse)
                {
                    state = ControlState.Controller;
                    UpdateState(false, ControlState.Controller);
                }
                else if (UIGetInputRewired.Instance.LastActiveControllerType() ==
                         ControllerType.Keyboard && !isUsingMouse)
                {
                    state = ControlState.Keyboard;
                    UpdateState(false, ControlState.Keyboard);
                }
            }
            else if (state == ControlState.Keyboard)
            {
                // Between keyboard and controller the state follows the last active device alone,
                // with no change to cursor visibility.
                if (UIGetInputRewired.Instance.LastActiveControllerType() == ControllerType.Joystick)
                {
                    state = ControlState.Controller;
                }
            }
            else if(state == ControlState.Controller)
            {
                if (UIGetInputRewired.Instance.LastActiveControllerType() == ControllerType.Keyboard)
                {
                    state = ControlState.Keyboard;
                }
            }

            // Measured from the last recorded position, not the previous frame. Example: recorded
            // (100, 100) and now (101, 102) is about 2.24 pixels, more than 2, so mouse mode
            // returns.
            if ((lastMousePosition - new Vector2(Input.mousePosition.x, Input.mousePosition.y)).magnitude > 2f)
            {
                state = ControlState.Mouse;
                isUsingMouse = true;
                UpdateState(true, ControlState.Mouse);
            }
        }

        private void HideCursor()
        {
            // Starting the coroutine by name lets InternalShowCursor cancel a pending hide with
            // StopCoroutine by the same name.
            if (m_Delay > 0)
                StartCoroutine("DelayedHide");
            else
                InternalHideCursor();
        }
        private void ShowCursor()
        {
            InternalShowCursor();
        }
        private IEnumerator DelayedHide()
        {
            yield return new WaitForSecondsRealtime(m_Delay);
            InternalHideCursor();
        }


        private void InternalHideCursor()
        {
            if (!_isShowingCursor)
                return;
            _isShowingCursor = false;
            Cursor.visible = false;
        }
        private void InternalShowCursor()
        {
            StopCoroutine("DelayedHide");
            if (_isShowingCursor && Cursor.visible)
                return;
            _isShowingCursor = true;
            Cursor.visible = true;
        }
    }
}
