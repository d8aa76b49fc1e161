/*
 * Drives the in-run HUD: health, shield, experience, gold, meta currency, level-up points, a DPS
 * readout and a control-mode label. Start pulls the level spawner and master state machine from
 * the shared container and the game state machine and character manager from their static
 * instances, then subscribes the update methods to their events. OnDestroy undoes those
 * subscriptions. Two switches govern visibility: game states activate or deactivate the whole
 * object, and master states set the canvas alpha. The DPS readout follows a shared IntVariable,
 * loaded from PlayerPrefs in Awake and flipped by ToggleDPSText.
 */
using System;
using DG.Tweening;
using MoreMountains.Feedbacks;
using MoreMountains.Tools;
using TMPro;
using UnityAtoms.BaseAtoms;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using VContainer;

namespace NORDEVEX.FSM
{
    public class UIDisplayStats : MonoBehaviour
    {
        /// <summary>
        /// Set in Start; every Update method reads it, so none of them may run before Start.
        /// </summary>
        private CharacterManager managerInstance;
        private GameStateMachine stateMachineInstance;
        private ILevelSpawner _levelSpawner;
        private MasterGameStateMachine _masterGameStateMachine;

        [SerializeField] private CanvasGroup canvasGroup;
        [SerializeField] private MMProgressBar healthBar;
        [SerializeField] private MMProgressBar shieldBar;
        [SerializeField] private MMProgressBar experienceBar;
        [SerializeField] private Image icon;
        [SerializeField] private TextMeshProUGUI txtLevelUp;
        [SerializeField] private TextMeshProUGUI txtLevelUpStat;
        [SerializeField] private TextMeshProUGUI txtGold;
        [SerializeField] private TextMeshProUGUI txtMetaCurrency;
        [SerializeField] private MMFeedbacks feedbackLevelUp;

        [SerializeField] private Transform subContainer;
        [SerializeField] private Transform levelUpContainer;
        [SerializeField] private TextMeshProUGUI txtDps;
        [SerializeField] private TextMeshProUGUI txtHealthValue;
        [SerializeField] private TextMeshProUGUI txtShieldValue;        
        [SerializeField] private TextMeshProUGUI txtDebugControlMode;

        [Header("Feedback")]
        [SerializeField] private MMFeedbacks feedbackMetaCurrency;
        
        /// <summary>
        /// Shared flag where any value above 0 means the DPS text is shown; 0 hides it.
        /// </summary>
        [Header("Variables")]
        [SerializeField] private IntVariable _showDPS;

        private bool forceHide = false;


        /// <summary>
        /// Flips the flag between exactly 0 and 1, and any positive value counts as on. Setting
        /// Value also raises Changed, so OnShowDPSUpdate runs as well and refreshes the text when
        /// the readout turns on.
        /// </summary>
        public void ToggleDPSText()
        {
            _showDPS.Value = _showDPS.Value > 0 ? (_showDPS.Value = 0) : (_showDPS.Value = 1);
            txtDps.gameObject.SetActive(_showDPS.Value > 0);
        }
        private void Awake()
        {
            // A stored ShowDPS of any positive number becomes 1, and anything else or a missing
            // key becomes 0.
            if (PlayerPrefs.HasKey("ShowDPS"))
            {
                var showDps= PlayerPrefs.GetInt("ShowDPS");
                _showDPS.Value = showDps > 0 ? 1 :0;
            }
            else
            {
                _showDPS.Value = 0;
            }
            // The handler is registered only after the initial value is set, so that assignment
            // does not call OnShowDPSUpdate.
            _showDPS.Changed.Register(OnShowDPSUpdate);
            Debug.Log("_HUD _showDPS Init " + _showDPS.Value);
        }

        /// <summary>
        /// Visibility follows the flag itself, and the text is recomputed only when turned on,
        /// because UpdateDps returns early while the flag is off.
        /// </summary>
        private void OnShowDPSUpdate(int value)
        {
            txtDps.gameObject.SetActive((_showDPS.Value > 0));
            if (value > 0)
            {
                UpdateDps();
            }
        }

        /// <summary>
        /// Runs on each level load. It re-pulls every value except DPS and control mode, which have
        /// their own events.
        /// </summary>
        private void Refresh()
        {
            OnCharacterHealthUpdated();
            UpdateGold();
            UpdateMetaCurrency();
            UpdateExp();
            UpdateLevelupPoints();
        }

        /// <summary>
        /// Subscriptions are made before the initial updates. The updates are still needed, because
        /// the events only report later changes and the HUD would otherwise stay blank until one
        /// fires.
        /// </summary>
        private void Start()
        {
            _levelSpawner  = NORDEVEX.CoreLifetimeScope.SharedContainer.Resolve<ILevelSpawner>();
            _levelSpawner.eventLoadLevel += Refresh;
            this.stateMachineInstance = GameStateMachine.Instance;
            this.stateMachineInstance.onStateEnter += OnStateEnter;
            var masterGameStateMachine = CoreLifetimeScope.SharedContainer.Resolve<MasterGameStateMachine>();
            _masterGameStateMachine = masterGameStateMachine;
            masterGameStateMachine.OnStateChange += HandleMasterGameStateDidChange;

            managerInstance = CharacterManager.Instance;
            managerInstance.eventCharacterHealthUpdated += OnCharacterHealthUpdated;
            managerInstance.eventExperienceUpdated += OnCharacterExpUpdated;
            managerInstance.eventInventoryPointsUpdated += UpdateLevelupPoints;
            managerInstance.eventCharacterGoldUpdated += OnCharacterGoldUpdated;
            managerInstance.eventCharacterMetaCurrencyUpdated += OnCharacterMetaCurrencyUpdated;
            managerInstance.OnPlayFeedbackMetaCurrencyUpdated += OnPlayFeedbackMetaCurrencyUpdated;
            managerInstance.eventCharacterRevived += OnCharacterRevived;
            managerInstance.eventCharacterDie += OnCharacterDie;
            managerInstance.DPSTracker.eventDPSUpdated += UpdateDps;
            managerInstance.eventControlModeUpdated += UpdateControlMode;


            UpdateGold();
            UpdateMetaCurrency();
            UpdateExp();
            UpdateLevelupPoints();
            txtDps.gameObject.SetActive((_showDPS.Value > 0));
            UpdateDps();
            UpdateControlMode();

            // Applies the master state that was current before the subscription, so the alpha is
            // right from the start.
            HandleMasterGameStateDidChange(masterGameStateMachine.CurrentState);
        }

        /// <summary>
        /// Each reference is null-checked because the object can be destroyed before Start has set
        /// it. The unsubscriptions mirror the ones made in Start.
        /// </summary>
        private void OnDestroy()
        {
            if (_showDPS != null)
            {
                _showDPS.Changed.Unregister(OnShowDPSUpdate);
            }

            if (_levelSpawner != null)
            {
                _levelSpawner.eventLoadLevel -= Refresh;
            }

            if (stateMachineInstance != null)
            {
                stateMachineInstance.onStateEnter -= OnStateEnter;
            }

            if (_masterGameStateMachine != null)
            {
                _masterGameStateMachine.OnStateChange -= HandleMasterGameStateDidChange;
            }

            if (managerInstance != null)
            {
                managerInstance.eventCharacterHealthUpdated -= OnCharacterHealthUpdated;
                managerInstance.eventExperienceUpdated -= OnCharacterExpUpdated;
                managerInstance.eventInventoryPointsUpdated -= UpdateLevelupPoints;
                managerInstance.eventCharacterGoldUpdated -= OnCharacterGoldUpdated;
                managerInstance.eventCharacterMetaCurrencyUpdated -= OnCharacterMetaCurrencyUpdated;
                managerInstance.OnPlayFeedbackMetaCurrencyUpdated -= OnPlayFeedbackMetaCurrencyUpdated;
                managerInstance.eventCharacterRevived -= OnCharacterRevived;
                managerInstance.eventCharacterDie -= OnCharacterDie;
                if (managerInstance.DPSTracker != null)
                {
                    managerInstance.DPSTracker.eventDPSUpdated -= UpdateDps;
                }
                managerInstance.eventControlModeUpdated -= UpdateControlMode;
            }
        }

        /// <summary>
        /// Hides by alpha instead of deactivation, so the object stays active and keeps receiving
        /// events; OnStateEnter handles activation separately. For example, with the Home state
        /// entered the object is inactive whatever the master state; otherwise it is visible only
        /// while the master state is InGame.
        /// </summary>
        private void HandleMasterGameStateDidChange(MasterGameState masterGameState)
        {
            forceHide = masterGameState != MasterGameState.InGame;
            canvasGroup.alpha = forceHide ? 0 : 1;
        }

        private void UpdateControlMode()
        {
            txtDebugControlMode.text = managerInstance.CharacterControlMode.ToString();
        }

        /// <summary>
        /// With DamagePerSec 12.34 and ExpGainRatio 0.25 the text reads "Dps: 12.3 Exp: 25.0%".
        /// </summary>
        private void UpdateDps()
        {
            if(_showDPS.Value<= 0) { return; }
            
            txtDps.text = $"Dps: {managerInstance.DPSTracker.DamagePerSec:F1} Exp: {managerInstance.DPSTracker.ExpGainRatio*100:F1}%";
        }

        private void UpdateLevelupPoints()
        {
            // Only txtLevelUp is checked; the other level-up objects are assumed to be assigned
            // whenever it is.
            if (txtLevelUp == null)
            {
                return;
            }

            // With 3 unspent points the badge shows "+3". The feedback plays on every call while
            // points remain, including calls from Start and Refresh.
            if (managerInstance.InventoryPoints.Count > 0)
            {
                txtLevelUp.gameObject.SetActive(true);
                txtLevelUpStat.gameObject.SetActive(true);
                levelUpContainer.gameObject.SetActive(true);
                txtLevelUpStat.text = $"+{managerInstance.InventoryPoints.Count}";
                
                feedbackLevelUp.PlayFeedbacks();
            }
            else
            {
                txtLevelUp.gameObject.SetActive(false);
                txtLevelUpStat.gameObject.SetActive(false);
                levelUpContainer.gameObject.SetActive(false);
            }
        }

        private void UpdateGold()
        {
            // Relies on Unity's object-to-bool conversion, which is also false for a destroyed
            // component.
            if (txtGold)
            {
                txtGold.text = managerInstance.Gold.ToString();
            }
        }
        
        private void UpdateMetaCurrency()
        {
            if (txtMetaCurrency)
            {
                txtMetaCurrency.text = managerInstance.MetaCurrencyInRun.ToString();
            }
        }
        
        private void UpdateExp()
        {
            var levelData = managerInstance.CharacterLevel;
            // The bar is updated with a max of 1, so this ratio is used as the fill directly: for
            // example, 40 of 160 experience gives a fill of 0.25.
            var progress = Convert.ToSingle(managerInstance.Experience / managerInstance.RequiredExperience());
            UpdateProgressBar(experienceBar, progress, 1);
        }

        /// <summary>
        /// Every state other than Home shows the HUD by activating the whole object.
        /// </summary>
        private void OnStateEnter(StateID state)
        {
            if (state != StateID.Home)
            {
                Show();
            }
            else
            {
                Hide();
            }
        }

        private void OnCharacterHealthUpdated()
        {
            // Writes back to the character manager, so overflowing health is clamped here before
            // display: 150 with a max of 120 becomes 120, showing a full bar and "120/120".
            if (managerInstance.Health > managerInstance.MaxHealth)
            {
                managerInstance.Health = managerInstance.MaxHealth;
            }
            
            // activeInHierarchy also reads false while a parent is inactive, in which case
            // SetActive(true) on the bar itself is still called.
            if (!healthBar.gameObject.activeInHierarchy)
            {
                healthBar.gameObject.SetActive(true);
            }

            if (managerInstance.HaveShield)
            {
                if (!shieldBar.gameObject.activeInHierarchy)
                {
                    shieldBar.gameObject.SetActive(true);
                }

                // Shield values are formatted with F0, so 37.6 of 50 shows "38/50".
                UpdateProgressBar(shieldBar, managerInstance.CurrentShieldValue, managerInstance.MaxShieldValue);
                txtShieldValue.text =
                    managerInstance.CurrentShieldValue.ToString("F0") + "/" +
                    managerInstance.MaxShieldValue.ToString("F0");
            }
            else
            {
                if (shieldBar.gameObject.activeInHierarchy)
                {
                    shieldBar.gameObject.SetActive(false);
                }
            }

            UpdateProgressBar(healthBar, managerInstance.Health, managerInstance.MaxHealth);
            var healthText = managerInstance.Health.ToString("F0") + "/" + managerInstance.MaxHealth.ToString("F0");
            // Characters with overheal get the overheal amount appended in green rich text, for
            // example "80/100 | 25".
            if (managerInstance.CharacterData != null && managerInstance.CharacterData.HasOverhealBehavior)
            {
                healthText += " | <color=#00FF00>" + managerInstance.OverHeal.ToString("F0") + "</color>";
            }

            txtHealthValue.text = healthText;
        }

        /// <summary>
        /// The fill is value divided by maxValue under float division: 30 of 120 gives 0.25, and a
        /// maxValue of 0 yields infinity or NaN.
        /// </summary>
        private void UpdateProgressBar(MMProgressBar progressBar, float value, float maxValue)
        {
            var fill = value / maxValue;
            progressBar.UpdateBar01(fill);
        }

        private void OnCharacterExpUpdated()
        {
            UpdateExp();
        }

        private static void UpdateProgress(Image bar, float percentage)
        {
            if (bar == null)
            {
                return;
            }

            bar.fillAmount = percentage;
        }

        /// <summary>
        /// Uses the value carried by the event instead of re-reading the manager, as UpdateGold
        /// does.
        /// </summary>
        private void OnCharacterGoldUpdated(int gold)
        {
            if (txtGold == null)
            {
                return;
            }

            txtGold.text = gold.ToString();
        }

        private void OnCharacterMetaCurrencyUpdated(int metaCurrency)
        {
            if (txtMetaCurrency == null)
            {
                return;
            }

            txtMetaCurrency.text = metaCurrency.ToString();
        }

        /// <summary>
        /// Plays only the feedback; the displayed amount is updated separately through the
        /// meta-currency event.
        /// </summary>
        private void OnPlayFeedbackMetaCurrencyUpdated()
        {
            if (feedbackMetaCurrency != null)
            {
                feedbackMetaCurrency.PlayFeedbacks();
            }
        }

        /// <summary>
        /// White marks the character as alive again, undoing the gray set by OnCharacterDie.
        /// </summary>
        private void OnCharacterRevived()
        {
            if (icon == null)
            {
                return;
            }

            icon.color = Color.white;
        }

        private void OnCharacterDie()
        {
            if (icon == null)
            {
                return;
            }

            icon.color = Color.gray;
        }

        /// <summary>
        /// Show and Hide toggle the whole object, so they also hide any child the canvas alpha
        /// would otherwise leave visible.
        /// </summary>
        public void Show()
        {
            gameObject.SetActive(true);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
