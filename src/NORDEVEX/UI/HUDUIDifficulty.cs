using TMPro;
using UnityEngine;
using VContainer;

namespace NORDEVEX.UI
{
    /// <summary>
    /// The current difficulty's name in the HUD, in the difficulty's colour.
    /// </summary>
    public class HUDUIDifficulty : MonoBehaviour
    {
        [SerializeField] private CanvasGroup canvasGroup;
        [SerializeField] private TextMeshProUGUI textDifficulty;

        private IGameStateProvider _gameStateProvider;

        private void Awake()
        {
            _gameStateProvider = CoreLifetimeScope.SharedContainer.Resolve<IGameStateProvider>();
            DataManager.Instance.OnDifficultyUpdate += OnDifficultyUpdate;
        }

        private void OnDestroy()
        {
            if (DataManager.Instance != null) DataManager.Instance.OnDifficultyUpdate -= OnDifficultyUpdate;
        }

        /// <summary>
        /// A difficulty chosen in the hub (entering it, the seal statue) shows here.
        /// </summary>
        private void OnDifficultyUpdate(DifficultyModifierData difficulty)
        {
            SetVisibility(true);
        }

        /// <summary>
        /// Showing refreshes the text first, so it follows a difficulty chosen since.
        /// </summary>
        public void SetVisibility(bool isShow)
        {
            if (isShow)
            {
                UpdateDifficulty();
            }

            canvasGroup.alpha = isShow ? 1 : 0;
        }

        private void UpdateDifficulty()
        {
            if (_gameStateProvider == null)
            {
                _gameStateProvider = CoreLifetimeScope.SharedContainer.Resolve<IGameStateProvider>();
            }

            var difficulty = _gameStateProvider.CurrentDifficultyModifier;
            if (difficulty == null || textDifficulty == null)
                return;

            textDifficulty.text = difficulty.NameUI;
            textDifficulty.color = difficulty.color;
        }
    }
}
