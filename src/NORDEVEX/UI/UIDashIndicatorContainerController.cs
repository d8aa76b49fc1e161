/*
 * Keeps a row of dash indicators in step with the character's dash stats. On each level load event
 * it grows the indicator pool to the current dash count, resets every indicator, applies the skin
 * matching activeStyle and shows only as many indicators as there are dashes. Every frame it then
 * pushes each dash's recovery progress, alpha values and animation settings to the indicators. It
 * reapplies the skin whenever activeStyle has changed since it was last applied. Services are
 * resolved from the shared container in Awake, before any level load can arrive.
 */
using System.Collections.Generic;
using NORDEVEX;
using UnityEngine;
using VContainer;

namespace NORDEVEX.UI
{
    public class UIDashIndicatorContainerController : MonoBehaviour
    {
        [SerializeField] private UIDashIndicatorController dashIndicatorPrefab;
        /// <summary>
        /// Pool of spawned indicators. The shown code only adds to it, and surplus entries are
        /// deactivated rather than destroyed, so index i stays matched to dash i.
        /// </summary>
        [SerializeField] private List<UIDashIndicatorController> dashIndicators = new List<UIDashIndicatorController>();
        [SerializeField] private UIDashIndicatorSkinManifest dashIndicatorSkinManifest;
        
        [Header("Fill layer alpha")]
        [SerializeField] private float progressFillFullAlpha = 1f;
        [SerializeField] private float progressFillNotFullAlpha = 0.6f;
        
        [Header("Background layer alpha")]
        [SerializeField] private float progressBackgroundFullAlpha = 0.5f;
        [SerializeField] private float progressBackgroundNotFullAlpha = 0.1f;
        
        [Header("Indicator animation")]
        [SerializeField]  private bool enablePopAnimation;
        [SerializeField] private bool enableActivationFlashAnimation = true;
        [SerializeField] private bool enableActivationScaleAnimation = true;
        
        [SerializeField]  private float activationScaleMax = 1.2f;
        [SerializeField]  private float popScaleMax = 1.2f;
        
        [SerializeField]  private float activationFlashAnimationDuration = 0.5f;
        [SerializeField]  private float activationScaleAnimationDuration = 0.2f;
        [SerializeField]  private float popAnimationDuration = 0.2f;
        
        [Header("Indicator style")]
        [SerializeField] private UIDashIndicatorType activeStyle;

        private ICharacterStatProvider _statProvider;
        private ILevelSpawner _levelSpawner;
        
        /// <summary>
        /// Style last applied by UpdateDashIndicatorSkin. It is compared with activeStyle each
        /// frame, so an inspector change reskins the indicators once.
        /// </summary>
        private UIDashIndicatorType _previousStyle;

        private void Awake()
        {
            _statProvider = CoreLifetimeScope.SharedContainer.Resolve<ICharacterStatProvider>();
            _levelSpawner = CoreLifetimeScope.SharedContainer.Resolve<ILevelSpawner>();
            
            // Refresh rebuilds the row on each level load. The handler is removed in OnDestroy so
            // a destroyed controller is not called.
            _levelSpawner.eventLoadLevel += Refresh;
        }

        private void OnDestroy()
        {
            _levelSpawner.eventLoadLevel -= Refresh;
        }

        private void Refresh()
        {
            InstantiateDashRecoveryProgressBar();
        }
        
        private void UpdateDashIndicatorSkin()
        {
            // Find returns the first skin whose type matches, or null when none does. In that case
            // the indicators keep their current skin, but _previousStyle is still updated, so the
            // lookup is not repeated every frame.
            var result = dashIndicatorSkinManifest.dashIndicatorSkins.Find(skin => skin.type == activeStyle);
            
            if (result!=null)
            {
                foreach (var dashIndicator in dashIndicators)
                {
                    dashIndicator.ChangeIndicatorSkin(result);
                }
            }
            
            _previousStyle = activeStyle;
        }
        
        private void InstantiateDashRecoveryProgressBar()
        {
            int numberOfDash = _statProvider.TotalPossibleDash;
            
            if (numberOfDash > dashIndicators.Count)
            {
                // Example: with three indicators and a TotalPossibleDash of five, two more are
                // spawned under this transform.
                for (int i = dashIndicators.Count; i < numberOfDash; i++)
                {
                    dashIndicators.Add(Instantiate(dashIndicatorPrefab, transform));
                }
            }
            
            foreach (var dashIndicator in dashIndicators)
            {
                // Clears each indicator's full-feedback state and stops its animations, hidden
                // ones included.
                dashIndicator.ResetProgress();
            }
            
            UpdateDashIndicatorSkin();
            
            for (int i = 0; i < numberOfDash; i++)
            {
                dashIndicators[i].gameObject.SetActive(true);
            }
            
            // Indicators left over from an earlier, larger dash count are hidden rather than
            // removed.
            for (int i = numberOfDash; i < dashIndicators.Count; i++)
            {
                dashIndicators[i].gameObject.SetActive(false);
            }
        }

        private void UpdateDashCooldownProgresses()
        {
            // There is nothing to draw before a level load has created indicators, or while the
            // stat provider has no character stats.
            if (dashIndicators.Count == 0 ||  _statProvider?.CharacterStat == null)
            {
                return;
            }
            
            if (_previousStyle != activeStyle)
            {
                UpdateDashIndicatorSkin();
            }

            // The list is grown on level load; a larger count before then only updates the
            // indicators that already exist.
            int numberOfDash = Mathf.Min(_statProvider.TotalPossibleDash, dashIndicators.Count);

            List<float> dashRecoveryDurationProgresses = _statProvider.DashRecoveryProgresses;

            for (int i = 0; i < numberOfDash; i++)
            {
                // A dash with no progress entry is treated as fully recovered. Example: three
                // dashes with progresses [1, 0.4] give indicators at 1, 0.4 and 1.
                float progress = i >= dashRecoveryDurationProgresses.Count ? 1f : dashRecoveryDurationProgresses[i];
                bool isDashFull = progress >= 1f;
                
                // Animation settings are pushed every frame so inspector edits apply during play.
                // The indicator's duration setters skip the work when the value is unchanged.
                dashIndicators[i].enableFlashAnimation = enableActivationFlashAnimation;
                dashIndicators[i].enablePopAnimation = enablePopAnimation;
                dashIndicators[i].enableHighlightScaleAnimation = enableActivationScaleAnimation;
                
                if (enablePopAnimation)
                {
                    dashIndicators[i].PopAnimationScale = popScaleMax;
                    dashIndicators[i].PopAnimationDuration = popAnimationDuration;
                }

                if (enableActivationFlashAnimation)
                {
                    dashIndicators[i].ActivationFlashAnimationDuration = activationFlashAnimationDuration;
                }
                
                if (enableActivationScaleAnimation)
                {
                    dashIndicators[i].ActivationScaleAnimationDuration = activationScaleAnimationDuration;
                    dashIndicators[i].ActivationAnimationScale = activationScaleMax;
                }
                
                // Progress is set after the enable flags because the indicator's setter reads
                // those flags to decide which completion feedbacks to play.
                dashIndicators[i].Progress = progress;

                // Full dashes get the stronger alphas. With the defaults, a recovering dash shows
                // fill 0.6 over background 0.1, and a full one shows fill 1 over 0.5.
                dashIndicators[i].BackgroundAlpha = isDashFull ? progressBackgroundFullAlpha : progressBackgroundNotFullAlpha;
                dashIndicators[i].FillAlpha = isDashFull ? progressFillFullAlpha : progressFillNotFullAlpha;
            }
        }

        private void Update()
        {
            UpdateDashCooldownProgresses();
        }
    }
}
