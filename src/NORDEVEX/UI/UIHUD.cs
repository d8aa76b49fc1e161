/*
 * Keeps the HUD canvas in step with the main menu and forwards visibility requests to its
 * difficulty and meta-currency widgets. On Awake it resolves IMainMenuManager from the shared
 * container and subscribes ShowUIHUD to eventShowMainMenu, so the event's flag shows or hides the
 * whole HUD; OnDestroy removes that subscription.
 */
using NORDEVEX.Collector;
using NORDEVEX.UI;
using I2.Loc;
using UnityEngine;
using VContainer;

namespace NORDEVEX.UI
{
    public class UIHUD : MonoBehaviour
    {

        [SerializeField] private CanvasGroup canvasGroup;

        [SerializeField] private HUDUIDifficulty difficulty;

        [SerializeField] private UIMetaCurrency metaCurrency;

        /// <summary>
        /// Guards Initialization so the manager is resolved and the handler subscribed at most
        /// once, even if it is called again.
        /// </summary>
        private bool _initialized;

        private IMainMenuManager _mainMenuManager;

        private void Initialization()
        {
            if (_initialized) return;
            _initialized = true;

            _mainMenuManager = CoreLifetimeScope.SharedContainer.Resolve<IMainMenuManager>();
            _mainMenuManager.eventShowMainMenu += ShowUIHUD;

        }

        private void Awake()
        {
            Initialization();
        }

        private void OnDestroy()
        {
            // Null only if Initialization never ran; in that case there is no handler to remove.
            if (_mainMenuManager != null)
            {
                _mainMenuManager.eventShowMainMenu -= ShowUIHUD;
                _mainMenuManager = null;
            }
        }

        /// <summary>
        /// Reads the HUD as shown for any alpha above zero.
        /// </summary>
        public bool IsShow => canvasGroup.alpha > 0;

        public void ShowUIHUD(bool isShow)
        {
            canvasGroup.interactable = isShow;
            canvasGroup.alpha = isShow ? 1 : 0;
        }
        public void ShowUIHUDDifficulty(bool isShow)
        {
            difficulty.SetVisibility(isShow);
        }

        public void ShowMetaCurrency(bool isShow)
        {
            metaCurrency.SetVisibility(isShow);
        }

        public void ForceShowMetaCurrency(bool isShow)
        {
            metaCurrency.ForceShowUI(isShow);
        }

    }
}
