/*
 * Draws one dash indicator: a fill image whose own material copy receives the recovery progress
 * and a mask, plus a background image and two highlight images. Each frame the container sets the
 * enable flags, the animation durations and scales, and then Progress. Progress plays the enabled
 * completion feedbacks once when it first reaches 1, and it rearms only after dropping below 1.
 * ChangeIndicatorSkin swaps the sprites, fill color, mask and flash alpha targets. ResetProgress
 * clears the playback state when a level loads.
 */
using System;
using NORDEVEX;
using MoreMountains.Feedbacks;
using UnityEngine;
using UnityEngine.UI;

namespace NORDEVEX.UI
{
    public class UIDashIndicatorController : MonoBehaviour
    {
        [SerializeField] private Image progressImage;
        [SerializeField] private Image backgroundImage;
        [SerializeField] private Image highlightInnerImage;
        [SerializeField] private Image highlightImage;

        [SerializeField] private MMFeedbacks popFeedback;
        [SerializeField] private MMFeedbacks flashFeedback;
        [SerializeField] private MMFeedbacks highlightScaleFeedback;
        
        [SerializeField] private Material progressMaterial;

        public bool enablePopAnimation;
        public bool enableFlashAnimation;
        public bool enableHighlightScaleAnimation;
        
        /// <summary>
        /// Scale feedbacks looked up on first use by their fixed position in the MMFeedbacks lists.
        /// If the cast fails, the field stays null and the lookup runs again on the next set.
        /// </summary>
        private MMFeedbackScale _cachedActivationScaleFeedback;
        private MMFeedbackScale _cachedPopFeedback;
        
        private float progress = 1f;
        private Material _processImageMaterial;
        /// <summary>
        /// Lazily copies progressMaterial so each indicator owns its own _Progress and _Mask
        /// values. Sharing the asset would make every indicator show the same fill. The copy is
        /// destroyed in OnDestroy.
        /// </summary>
        private Material ProcessImageMaterial
        {
            get
            {
                if (_processImageMaterial==null)
                {
                    _processImageMaterial = Instantiate(progressMaterial);
                }
                return _processImageMaterial;
            }
        }

        /// <summary>
        /// fullFeedbackCanPlay is armed while progress is below 1 and consumed when the full
        /// feedbacks start. feedbackCompleted blocks a new start until OnFeedbackCompleted runs.
        /// </summary>
        private bool fullFeedbackCanPlay = true;
        private bool feedbackCompleted = true;
        
        public void ChangeIndicatorSkin(UIDashIndicatorSkin dashIndicatorSkin)
        {
            progressImage.sprite = dashIndicatorSkin.fillSprite;
            // The skin's color includes an alpha, but the container's FillAlpha write on the next
            // frame replaces it.
            progressImage.color = dashIndicatorSkin.fillColor;
            progressImage.material = ProcessImageMaterial;
            
            backgroundImage.sprite = dashIndicatorSkin.backgroundSprite;
            
            highlightInnerImage.sprite = dashIndicatorSkin.highlightInnerSprite;
            highlightImage.sprite = dashIndicatorSkin.highlightOuterSprite;

            // Only image-alpha feedbacks bound to the two highlight images are retargeted. The
            // skin's activate alpha becomes the value that the curve's one maps to, so each skin
            // flashes at its own strength.
            foreach (var feedback in flashFeedback.Feedbacks)
            {
                if (feedback is MMFeedbackImageAlpha imageAlpha)
                {
                    if (imageAlpha.BoundImage == highlightInnerImage)
                    {
                        imageAlpha.CurveRemapOne = dashIndicatorSkin.highlightInnerActivateAlpha;
                    }
                    else if (imageAlpha.BoundImage == highlightImage)
                    {
                        imageAlpha.CurveRemapOne = dashIndicatorSkin.highlightOuterActivateAlpha;
                    }
                }
            }
            
            
            ProcessImageMaterial.SetTexture("_Mask", dashIndicatorSkin.fillMask.texture);
        }
        
        public float PopAnimationDuration
        {
            set
            {
                // Skips when pop animation is off or the total duration already equals the value,
                // so feedbacks are not rewritten every frame. Otherwise each feedback is given the
                // full value.
                if (!enablePopAnimation || popFeedback.TotalDuration == value)
                {
                    return;
                }
                foreach (var feedback in popFeedback.Feedbacks)
                {
                    feedback.FeedbackDuration = value;
                }
            }
        }
        
        public float ActivationFlashAnimationDuration
        {
            set
            {
                if (!enableFlashAnimation || flashFeedback.TotalDuration == value)
                {
                    return;
                }
                foreach (var feedback in flashFeedback.Feedbacks)
                {
                    feedback.FeedbackDuration = value;
                }
            }
        }

        public float ActivationScaleAnimationDuration
        {
            set
            {
                if (!enableHighlightScaleAnimation || highlightScaleFeedback.TotalDuration == value)
                {
                    return;
                }
                foreach (var feedback in highlightScaleFeedback.Feedbacks)
                {
                    feedback.FeedbackDuration = value;
                }
            }
        }
        
        public float ActivationAnimationScale
        {
            set
            {
                if (_cachedActivationScaleFeedback == null)
                {
                    _cachedActivationScaleFeedback = highlightScaleFeedback.Feedbacks[1] as MMFeedbackScale;
                }

                if (_cachedActivationScaleFeedback == null)
                {
                    return;
                }
                
                // RemapCurveOne is the scale reached when the feedback's curve hits one, for
                // example the container's default of 1.2.
                _cachedActivationScaleFeedback.RemapCurveOne = value;
            }
        }
        
        public float PopAnimationScale
        {
            set
            {
                if (_cachedPopFeedback == null)
                {
                    _cachedPopFeedback = popFeedback.Feedbacks[0] as MMFeedbackScale;
                }

                if (_cachedPopFeedback == null)
                {
                    return;
                }
                
                _cachedPopFeedback.RemapCurveOne = value;
            }
        }

        public float Progress
        {
            get => progress;
            set
            {
                progress = value;

                // Trace: 0.5 arms; 1.0 plays the enabled feedbacks and disarms; further 1.0 values
                // do nothing; 0.3 rearms. If 1.0 returns before OnFeedbackCompleted, the indicator
                // stays armed and plays on the first frame at or above 1 after completion is
                // reported.
                if (progress >= 1f)
                {
                    if (fullFeedbackCanPlay)
                    {
                        if (feedbackCompleted)
                        {
                            fullFeedbackCanPlay = false;
                            
                            if (enablePopAnimation && popFeedback!=null)
                            {
                                popFeedback.PlayFeedbacks();
                                // feedbackCompleted only drops when a feedback actually played.
                                // With every animation disabled, the indicator never waits for a
                                // completion call.
                                feedbackCompleted = false;
                            }

                            if (enableFlashAnimation && flashFeedback!=null)
                            {
                                flashFeedback.PlayFeedbacks();
                                feedbackCompleted = false;
                            }

                            if (enableHighlightScaleAnimation && highlightScaleFeedback!=null)
                            {
                                highlightScaleFeedback.PlayFeedbacks();
                                feedbackCompleted = false;
                            }
                        }
                    }
                }
                else
                {
                    fullFeedbackCanPlay = true;
                }
                
                UpdateProgressToMaterial();
            }
        }
        
        public float FillAlpha
        {
            get => progressImage.color.a;
            // Color is a struct, so the whole color is rebuilt with the current RGB and only the
            // alpha replaced.
            set => progressImage.color = new Color(progressImage.color.r, progressImage.color.g, progressImage.color.b, value);
        }
        
        public float BackgroundAlpha
        {
            get => backgroundImage.color.a;
            set => backgroundImage.color = new Color(backgroundImage.color.r, backgroundImage.color.g, backgroundImage.color.b, value);
        }
        
        public void OnFeedbackCompleted()
        {
            feedbackCompleted = true;
        }
        
        public void ResetProgress()
        {
            // Restores the armed, completed state so the first full progress after a level load
            // plays again. It also stops any animation still running.
            fullFeedbackCanPlay = true;
            feedbackCompleted = true;
            
            popFeedback.StopFeedbacks();
            flashFeedback.StopFeedbacks();
            highlightScaleFeedback.StopFeedbacks();
        }

        private void OnDestroy()
        {
            if (_processImageMaterial!=null)
            {
                Destroy(_processImageMaterial);
            }
        }

        private void UpdateProgressToMaterial()
        {
            ProcessImageMaterial.SetFloat("_Progress", progress);
        }
    }
}
