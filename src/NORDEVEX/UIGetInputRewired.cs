/*
 * Wraps one Rewired player so UI code can read buttons and axes through a single switch,
 * StopInput, which makes every read return false or 0.
 */
using Rewired;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// Reads the UI and hero actions of one Rewired player. While StopInput is set every read
    /// gives no input.
    /// </summary>
    public class UIGetInputRewired : MonoBehaviour
    {
        public static UIGetInputRewired Instance { get; private set; }

        [SerializeField] private int playerId = 0;

        public Player PlayerUI { get; private set; }

        public bool StopInput { get; set; }

        private void Awake()
        {
            // Only the first instance becomes Instance. Later ones still bind their own player but
            // are not reachable through it.
            if (Instance == null)
            {
                Instance = this;
            }

            // The player is fetched once in Awake; playerId changes after that have no effect.
            PlayerUI = ReInput.players.GetPlayer(playerId);
        }

        private void OnDestroy()
        {
            // Only the registered instance clears Instance, so destroying a later duplicate leaves
            // the first one in place.
            if (Instance == this)
            {
                Instance = null;
            }
        }

        private bool CanRead => PlayerUI != null && !StopInput;

        public bool GetButtonDown(string actionName)
        {
            return CanRead && PlayerUI.GetButtonDown(actionName);
        }

        public float GetAxis(string actionName)
        {
            return CanRead ? PlayerUI.GetAxis(actionName) : 0f;
        }

        public float GetAxisRaw(string actionName)
        {
            return CanRead ? PlayerUI.GetAxisRaw(actionName) : 0f;
        }

        public bool GetAnyButton()
        {
            return CanRead && PlayerUI.GetAnyButton();
        }

        public bool GetAnyNegativeButton()
        {
            return CanRead && PlayerUI.GetAnyNegativeButton();
        }

        /// <summary>
        /// This ignores StopInput. With no player or no controller used yet, it reports Keyboard.
        /// </summary>
        public ControllerType LastActiveControllerType()
        {
            var controller = PlayerUI != null ? PlayerUI.controllers.GetLastActiveController() : null;
            return controller != null ? controller.type : ControllerType.Keyboard;
        }
    }
}
