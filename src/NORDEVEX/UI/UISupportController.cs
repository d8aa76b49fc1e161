/*
 * Wires three optional link buttons to open URLs from the game config, and lets the pause screen
 * switch all three on or off through IsInteractive.
 */
using UnityEngine;
using UnityEngine.UI;
using VContainer;

namespace NORDEVEX.UI
{
    /// <summary>
    /// The pause screen's support links: Discord, the store page and the studio's other game, from
    /// the game config. Not interactive while a popup is over the pause screen.
    /// </summary>
    public class UISupportController : MonoBehaviour
    {
        [SerializeField] private Button discordButton;
        [SerializeField] private Button wishlistButton;
        [SerializeField] private Button otherGameButton;

        private IGameStateProvider _gameStateProvider;
        private bool _isInteractive = true;

        public bool IsInteractive
        {
            get => _isInteractive;
            set
            {
                // The flag is stored even when some buttons are unassigned; SetInteractable skips
                // missing ones.
                _isInteractive = value;
                SetInteractable(discordButton, value);
                SetInteractable(wishlistButton, value);
                SetInteractable(otherGameButton, value);
            }
        }

        private void Awake()
        {
            _gameStateProvider = CoreLifetimeScope.SharedContainer.Resolve<IGameStateProvider>();
            if (discordButton)
                discordButton.onClick.AddListener(() => Application.OpenURL(_gameStateProvider.GameConfig.discordURL));
            if (wishlistButton)
                wishlistButton.onClick.AddListener(() => Application.OpenURL(_gameStateProvider.GameConfig.appSteamURL));
            if (otherGameButton)
                otherGameButton.onClick.AddListener(() => Application.OpenURL(_gameStateProvider.GameConfig.otherGameURL));
        }

        private static void SetInteractable(Button button, bool value)
        {
            if (button)
                button.interactable = value;
        }
    }
}
