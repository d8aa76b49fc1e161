using TMPro;
using UnityEngine;
using VContainer;

namespace NORDEVEX.UI
{
    /// <summary>
    /// The current character's class in the inventory screen: its name, tinted by the highest
    /// difficulty beaten, and, while the stat panel's perk region is hovered, the perk panel.
    /// </summary>
    public class UICharacterClassPreviewInfo : MonoBehaviour, IUICharacterClassPreviewInfo
    {
        [SerializeField] private TextMeshProUGUI textClassName;
        [SerializeField] private UICharacterInfoPanel characterInfoPanel;

        private IGameStateProvider _gameStateProvider;
        private bool _isShowingPerk;

        private IGameStateProvider GameStateProvider
        {
            get
            {
                if (_gameStateProvider == null)
                {
                    _gameStateProvider = CoreLifetimeScope.SharedContainer.Resolve<IGameStateProvider>();
                }

                return _gameStateProvider;
            }
        }

        /// <summary>
        /// Called each time the inventory screen opens; the perk panel starts hidden.
        /// </summary>
        public void UpdateInfo()
        {
            var characterData = GameStateProvider.CurrentCharacterData;
            if (characterData == null)
                return;

            if (textClassName)
            {
                textClassName.text = TranslationUtil.GetTermTranslationSafe(I2TermsUtility.GetCharacterClass(characterData.characterID.ToString()));
                textClassName.color = characterInfoPanel.GetColor(characterData.characterID);
            }

            _isShowingPerk = false;
            characterInfoPanel.Hide(false);
        }

        public void ShowInforPerk()
        {
            var characterData = GameStateProvider.CurrentCharacterData;
            if (characterData == null)
                return;

            _isShowingPerk = true;
            characterInfoPanel.UpdateData(characterData, true, true);
        }

        public void HideInforPerk()
        {
            // Also called on every switch to the controller, so it only fades when shown.
            if (!_isShowingPerk)
                return;

            _isShowingPerk = false;
            characterInfoPanel.Hide(true);
        }
    }
}
