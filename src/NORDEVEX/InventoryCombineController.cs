/*
 * Drives the inventory's combine panel. Initialization runs once: it resolves the services from
 * the shared container, primes the feedback players and builds one guide button per configured
 * type. Show locks the UI controller provider and subscribes UpdateUIGuide to controller map
 * changes. Hide undoes both, so the two calls must come in pairs. While the panel is open,
 * UpdateUICombine decides whether the combine button is interactable, what hint text shows and
 * which of the can/can-not feedbacks is armed. Callers play the begin and finish feedbacks around
 * the actual combine.
 */
using System;
using System.Collections.Generic;
using NORDEVEX.UI;
using MoreMountains.Feedbacks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VContainer;

namespace NORDEVEX {
    public class InventoryCombineController : MonoBehaviour {
        [SerializeField] private MMFeedbacks _feedbackBeginCombine;
        [SerializeField] private MMFeedbacks _feedbackFinishCombine;
        /// <summary>
        /// The CanPlay flags of these two players double as state: the one set true is the outcome
        /// last announced by ConfigFeedbackCombine.
        /// </summary>
        [SerializeField] private MMF_Player _feedbackCanCombine;
        [SerializeField] private MMF_Player _feedbackCanNotCombine;

        [SerializeField] private UberButton combineButton;
        [SerializeField] private TextMeshProUGUI text;

        [Header("UI Guide")]
        [SerializeField] private List<TypeUIControllerButton> _typeUIControllerButtons = new();
        [SerializeField] private UIButtonController guidePrefab;
        [SerializeField] private RectTransform guideContainer;
        /// <summary>
        /// Filled by SetupUIGuide in the same order as _typeUIControllerButtons, and re-skinned by
        /// UpdateUIGuide.
        /// </summary>
        private List<UIButtonController> _uiGuideControllers = new();

        /// <summary>
        /// Initialization is public and also called from Awake, so this guard keeps a second call
        /// from re-resolving services or rebuilding the guide.
        /// </summary>
        private bool _initialized;
        private IUIControllerProvider _uiControllerProvider;

        public UberButton CombineButton => combineButton;

        private IInventoryCombiner _inventoryCombiner;
        private IGameStateProvider _gameStateProvider;
        private ICharacterStatProvider _characterStatProvider;

        private void Awake() {
            Initialization();
        }

        public void Initialization() {
            if (_initialized) {
                return;
            }

            _initialized = true;
            // The services must be resolved before the guide setup below, because UpdateUIGuide
            // reads sprites from _uiControllerProvider.
            _uiControllerProvider = CoreLifetimeScope.SharedContainer.Resolve<IUIControllerProvider>();
            _inventoryCombiner = CoreLifetimeScope.SharedContainer.Resolve<IInventoryCombiner>();
            _gameStateProvider = CoreLifetimeScope.SharedContainer.Resolve<IGameStateProvider>();
            _characterStatProvider = CoreLifetimeScope.SharedContainer.Resolve<ICharacterStatProvider>();
            _feedbackBeginCombine.Initialization();
            _feedbackFinishCombine.Initialization();
            _feedbackCanCombine.Initialization();
            _feedbackCanNotCombine.Initialization();
            // Both flags start false, so the first ConfigFeedbackCombine call sees a change and
            // plays one of the two feedbacks.
            _feedbackCanCombine.CanPlay = false;
            _feedbackCanNotCombine.CanPlay = false;

            SetupUIGuide();
            UpdateUIGuide();
        }

        public void Show() {
            gameObject.SetActive(true);
            // Each Show adds one subscription and each Hide removes one. Calling Show twice
            // without a Hide leaves the handler attached twice.
            _uiControllerProvider.Hide();
            _uiControllerProvider.IsLock = true;
            _uiControllerProvider.OnControllerMapTypeChange += UpdateUIGuide;

            UpdateUIGuide();
            // The panel always opens in the cannot-combine state and shows the "select N more"
            // hint.
            UpdateUICombine(false);

            var priceCombine = _inventoryCombiner.GetPriceCombine();
            var combineTranslation = TranslationUtil.GetTermTranslationSafe("Button_ContextMenu_Combine", "Combine");
            // For example, a price of 30 with CanPayHpToBuyItem true gives "<Combine> - 30hp", and
            // gives "<Combine> - 30g" otherwise. A price of 0 always shows the bare label.
            if (_gameStateProvider.GameConfig.enableShowPriceInButtonCombine && priceCombine != 0) {
                combineButton.Text.text = $"{combineTranslation} - {priceCombine}{(_characterStatProvider.CanPayHpToBuyItem ? "hp" : "g")}";
            } else {
                combineButton.Text.text = combineTranslation;
            }

            // Re-enabled on every Show because EmitFeedbackFinishCombine hides it.
            guideContainer.gameObject.SetActive(true);
        }

        public void Hide() {
            gameObject.SetActive(false);
            _uiControllerProvider.IsLock = false;
            _uiControllerProvider.OnControllerMapTypeChange -= UpdateUIGuide;
        }

        public void EmitFeedbackBeginCombine() {
            if (_feedbackBeginCombine != null) {
                _feedbackBeginCombine.PlayFeedbacks();
            }
        }

        public void EmitFeedbackFinishCombine() {
            if (_feedbackFinishCombine != null) {
                _feedbackFinishCombine.PlayFeedbacks();
            }

            // The guide stays hidden after a finished combine until the next Show.
            guideContainer.gameObject.SetActive(false);
        }

        /// <summary>
        /// Also runs as the OnControllerMapTypeChange handler. If the provider has no sprite for a
        /// type, that button keeps its previous sprite.
        /// </summary>
        public void UpdateUIGuide() {
            if (_uiGuideControllers.Count <= 0) {
                return;
            }

            foreach (var uiButtonController in _uiGuideControllers) {
                var sprite = _uiControllerProvider.GetSpriteByType(uiButtonController.TypeUI);
                if (sprite != null) {
                    uiButtonController.SetSpriteForImage(sprite);
                }
            }
        }

        /// <summary>
        /// The guide entry built for TypeUIControllerButton.Combine. It stays null when no such
        /// type is configured, hence the Unity bool checks before use.
        /// </summary>
        private UIButtonController uiCombine;

        /// <summary>
        /// Every call first disables the button, hides the combine guide and shows the text. Only
        /// the case where a combine is possible and affordable re-enables the button and hides the
        /// text. When the combine is possible but unaffordable, the can-combine feedback has
        /// already been armed, yet the button stays disabled and "Not enough gold" shows.
        /// </summary>
        public void UpdateUICombine(bool canCombine) {
            var canPurchaseItem = _inventoryCombiner.CheckCanPurchaseItem();
            if (uiCombine) {
                uiCombine.gameObject.SetActive(false);
            }

            combineButton.IsInteractable = false;
            text.gameObject.SetActive(true);

            ConfigFeedbackCombine(canCombine);
            string combineText;
            if (canCombine) {
                if (!canPurchaseItem) {
                    combineText = TranslationUtil.GetTermTranslationSafe("UI_Inventory_CanNotCombine", "Not enough gold");
                    text.text = combineText;
                    return;
                }

                combineButton.IsInteractable = true;
                if (uiCombine) {
                    uiCombine.gameObject.SetActive(true);
                }

                text.gameObject.SetActive(false);
                return;
            }


            // A NumberCombine of 2 picks the plural term and yields "Select 2 more weapons". A
            // value of 1 uses the singular term, whose default text has no {0} for Replace to
            // fill.
            var translation = _inventoryCombiner.NumberCombine > 1
                ? TranslationUtil.GetTermTranslationSafe("UI_Inventory_Combine_Description_Plural", "Select {0} more weapons")
                : TranslationUtil.GetTermTranslationSafe("UI_Inventory_Combine_Description", "Select 1 more weapon");
            text.text = translation.Replace("{0}", $"{_inventoryCombiner.NumberCombine}");
        }

        /// <summary>
        /// Plays a feedback only when the outcome changes. Repeated calls with the same value do
        /// nothing, and a switch arms the new player and disarms the other.
        /// </summary>
        private void ConfigFeedbackCombine(bool canCombine) {
            if (canCombine) {
                if (!_feedbackCanCombine.CanPlay) {
                    _feedbackCanCombine.CanPlay = true;
                    _feedbackCanCombine.PlayFeedbacks();
                    _feedbackCanNotCombine.CanPlay = false;
                }
            } else {
                if (!_feedbackCanNotCombine.CanPlay) {
                    _feedbackCanNotCombine.CanPlay = true;
                    _feedbackCanNotCombine.PlayFeedbacks();
                    _feedbackCanCombine.CanPlay = false;
                }
            }
        }

        private void SetupUIGuide() {
            // The list and the container children are cleared before instantiating, so the guide
            // holds only what this call builds.
            _uiGuideControllers.Clear();
            RGUtility.ClearChildren(guideContainer, true);
            if (_typeUIControllerButtons.Count <= 0) {
                return;
            }

            foreach (var typeUIControllerButton in _typeUIControllerButtons) {
                var newUIGuideController = Instantiate(guidePrefab, guideContainer);
                newUIGuideController.SetText(typeUIControllerButton);
                _uiGuideControllers.Add(newUIGuideController);
                // If several entries are Combine, the last one built becomes uiCombine.
                if (typeUIControllerButton == TypeUIControllerButton.Combine) {
                    uiCombine = newUIGuideController;
                }
            }
        }
    }
}
