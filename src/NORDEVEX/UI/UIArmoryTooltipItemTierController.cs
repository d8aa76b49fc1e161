/*
 * Controls the tier-switching hint and input on the armory item tooltip. Refresh hides the panel
 * for fixed-tier items and otherwise picks an icon and label from the item's tier position and the
 * current input device. Update reads the mouse wheel or the gamepad's alternative navigation axis
 * and turns it into IncreaseTier or DecreaseTier calls, at most one per delayScroll seconds. A
 * successful change plays a sound and a scale feedback. The tooltip manager, cursor manager and
 * sound player come from the shared container in Start, so no other method works before Start.
 */
using MoreMountains.Feedbacks;
using UnityEngine;
using UnityEngine.UI;
using VContainer;

namespace NORDEVEX.UI
{
    public class UIArmoryTooltipItemTierController : MonoBehaviour
    {
        [SerializeField] private RectTransform container;
        [SerializeField] private Image          controlIcon;

        [Header("Control configure")]
        [SerializeField] private float          delayScroll = 0.5f;

        [Header("Controller icon")]
        [SerializeField] private Sprite         controllerUpIcon;
        [SerializeField] private Sprite         controllerDownIcon;
        [SerializeField] private Sprite         controllerUpDownIcon;

        [Header("Mouse icon")]
        [SerializeField] private Sprite         mouseWheelUpIcon;
        [SerializeField] private Sprite         mouseWheelDownIcon;
        [SerializeField] private Sprite         mouseWheelUpDownIcon;

        [Header("Label text")]
        [SerializeField] private GameObject     previousTierText;
        [SerializeField] private GameObject     nextTierText;
        [SerializeField] private GameObject     previousOrNextTierText;
        
        [Header("Switch effect")]
        [SerializeField] private GameSoundID changeTierSfx;
        [SerializeField] private MMFeedbacks    tierChangeFeedback;
        /// <summary>
        /// This is pushed into each MMFeedbackScale's RemapCurveOne when an effect plays, so it
        /// sets the peak scale of the bump.
        /// </summary>
        [SerializeField] private float          tierChangeEffectScale = 1.015f;
        [SerializeField] private bool           updateGridColor;
        public bool ShowTierColor => updateGridColor;

        private IArmoryRoomTooltipManager _tooltip;
        private ICursorManager _cursorManager;
        private ISoundPlayer _soundPlayer;

        /// <summary>
        /// This starts at 0, so the first effect always writes the scale into the feedbacks unless
        /// tierChangeEffectScale is also 0.
        /// </summary>
        private float _previousTierChangeEffectScale;
        
        private float _prevTierChangeTime;

        private void Start() {
            _tooltip            = CoreLifetimeScope.SharedContainer.Resolve<IArmoryRoomTooltipManager>();
            _cursorManager      = CoreLifetimeScope.SharedContainer.Resolve<ICursorManager>();
            _soundPlayer        = CoreLifetimeScope.SharedContainer.Resolve<ISoundPlayer>();
            _previousTierChangeEffectScale = 0;
        }

        /// <summary>
        /// Items with a fixed tier hide the whole container, so the label and icon are not updated
        /// for them.
        /// </summary>
        public void Refresh() {
            if (_tooltip.CurrentItemData.FixedTier) {
                container.gameObject.SetActive(false);
                return;
            }

            container.gameObject.SetActive(true);
            
            UpdateIconAndText();
        }

        private void UpdateIconAndText()
        {
            // At max tier only the upward hint shows, labelled previous tier. At min tier only the
            // downward hint shows, labelled next tier. Between them both directions show, and max
            // tier is checked first if both hold.
            if (_tooltip.CurrentItemData.InstancedItem.IsMaxTier)
            {
                if (_cursorManager.GameControlState == ControlState.Gamepad)
                {
                    controlIcon.sprite = controllerUpIcon;
                }
                else
                {
                    controlIcon.sprite = mouseWheelUpIcon;
                }

                previousOrNextTierText.SetActive(false);
                nextTierText.SetActive(false);
                previousTierText.SetActive(true);
            }
            else if (_tooltip.CurrentItemData.InstancedItem.IsMinTier)
            {
                if (_cursorManager.GameControlState == ControlState.Gamepad)
                {
                    controlIcon.sprite = controllerDownIcon;
                }
                else
                {
                    controlIcon.sprite = mouseWheelDownIcon;
                }

                previousOrNextTierText.SetActive(false);
                previousTierText.SetActive(false);
                nextTierText.SetActive(true);
            }
            else
            {
                if (_cursorManager.GameControlState == ControlState.Gamepad)
                {
                    controlIcon.sprite = controllerUpDownIcon;
                }
                else
                {
                    controlIcon.sprite = mouseWheelUpDownIcon;
                }

                previousOrNextTierText.SetActive(true);
                nextTierText.SetActive(false);
                previousTierText.SetActive(false);
            }

            // The layout is rebuilt immediately so the container resizes to the label just
            // switched on, without waiting a frame.
            LayoutRebuilder.ForceRebuildLayoutImmediate(container);
        }

        public void PlayTierChangeEffect() {
            _soundPlayer.PlayUISound(changeTierSfx);

            // The feedback list is walked only when the configured scale has changed since the
            // last write, which also lets a scale edited at runtime take effect.
            if (_previousTierChangeEffectScale != tierChangeEffectScale) {
                foreach (var feedback in tierChangeFeedback.Feedbacks) {
                    if (feedback is MMFeedbackScale f) {
                        f.RemapCurveOne = tierChangeEffectScale;
                    }
                }
                _previousTierChangeEffectScale = tierChangeEffectScale;
            }
            
            tierChangeFeedback.PlayFeedbacks();
        }
        
        public void IncreaseTier() {
            // Nothing changes while the tooltip is hidden or the tier is fixed. The effect plays
            // only when the item reports an actual change, but the hint is refreshed either way.
            if (!_tooltip.IsShowingTooltip || _tooltip.CurrentItemData.FixedTier) return;

            if (_tooltip.CurrentItemData.IncreaseTier(updateGridColor)) {
                PlayTierChangeEffect();
            }
            
            UpdateIconAndText();
        }

        public void DecreaseTier() {
            if (!_tooltip.IsShowingTooltip || _tooltip.CurrentItemData.FixedTier) return;

            if (_tooltip.CurrentItemData.DecreaseTier(updateGridColor))
            {
                PlayTierChangeEffect();
            }

            UpdateIconAndText();
        }
        
        public void Update()
        {
            if (!_tooltip.IsShowingTooltip)
            {
                return;
            }

            var scrollDelta = 0f;
            // Any control state other than Kbm or Gamepad leaves the delta at 0, so no tier change
            // happens.
            if (_cursorManager.GameControlState == ControlState.Kbm)
            {
                scrollDelta = Input.mouseScrollDelta.y;
            }
            else if (_cursorManager.GameControlState == ControlState.Gamepad)
            {
                scrollDelta = Utilities.GetAlternativeNavigationVector().y;
            }

            
            // Unscaled time keeps the throttle working while the game is paused or slowed.
            var currentTime = Time.unscaledTime;
            if (currentTime > _prevTierChangeTime + delayScroll)
            {
                // The timer resets only on real input. With delayScroll 0.5 and a change at 10.0,
                // scrolling at 10.3 is ignored and scrolling at 10.6 is accepted.
                if (scrollDelta != 0)
                {
                    _prevTierChangeTime = currentTime;
                }
                
                // A negative delta (wheel down or stick down) raises the tier and a positive delta
                // lowers it.
                if (scrollDelta < 0)
                {
                    IncreaseTier();
                }
                else if (scrollDelta > 0)
                {
                    DecreaseTier();
                }
            }
        }
    }
}
