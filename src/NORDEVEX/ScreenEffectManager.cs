/*
 * Runs screen transitions in two ways. The first animates post-processing volume components: a
 * Transition component's progress, or the Overlay intensity on one of two volumes. The second
 * animates a UI Graphic, either by sweeping a "_Cutoff" float on a per-instance copy of its
 * material or by a plain alpha fade. Awake runs Initialization once, which fetches the components,
 * clones the material and hides the graphic through ResetState. Each public call looks up a
 * configuration by effect ID in a serialized list, tweens a value with DOTween and invokes the
 * callback when the tween completes. The cutoff material is attached only during directional
 * sweeps; fades and ResetState set the graphic's material to null.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using SCPE;
using UnityEngine.Rendering;
using DG.Tweening;
using UnityEngine.UI;
using VContainer;
using Random = UnityEngine.Random;

namespace NORDEVEX
{
    [AutoContainerRegister]
    public class ScreenEffectManager : MonoBehaviour, ITransitionManager
    {
        /// <summary>
        /// Volume whose profile supplies the Transition component and the Overlay used when
        /// volumeIndex is 0.
        /// </summary>
        [SerializeField] private Volume _targetVolume;
        /// <summary>
        /// Supplies the Overlay used for any volumeIndex other than 0.
        /// </summary>
        [SerializeField] private Volume _secondTargetVolume;

        [Header("Graphic Transition Config")]
        
        [SerializeField] private Graphic targetGraphic;
        [SerializeField] private CanvasScaler canvasScaler;
        [SerializeField] private List<TransitionEffectConfiguration> effects;
        [SerializeField] private List<TransitionGraphic> transEffects;
        
        /// <summary>
        /// Guards Initialization so that a second call does nothing.
        /// </summary>
        private bool _initialized = false;
        private Transition _transition;
        private Overlay _overlay;
        private Overlay _overlaySecond;
        private bool _isTransitionIn;
        /// <summary>
        /// Copy of targetGraphic's material, so SetFloat and SetTexture change only this graphic
        /// and not the shared material asset.
        /// </summary>
        private Material _instanceMaterial;
        /// <summary>
        /// Holds only the alpha-fade tween, so that a new fade can kill a running one. The
        /// directional sweep tweens are not stored here.
        /// </summary>
        private Tween transitionTween;
        
        private void Awake()
        {
            Initialization();
        }

        private void Initialization()
        {
            if (_initialized)
            {
                return;
            }

            _initialized = true;

            // TryGet leaves the out field null when the profile lacks that component; the checks
            // below log that case.
            _targetVolume.profile.TryGet(out _transition);
            _targetVolume.profile.TryGet(out _overlay);
            _secondTargetVolume.profile.TryGet(out _overlaySecond);

            if(_transition == null)
            {
                Debug.LogError("Transition Component not found");
            }
            
            if(_overlay == null || _overlaySecond == null)
            {
                Debug.LogError("Overlay Component not found");
            }
            
            _instanceMaterial = null;
            if (_instanceMaterial == null)
            {
	            // Clones the material and assigns the clone back, so the graphic renders with the
	            // instance that SetProgress and SetTexture modify.
	            _instanceMaterial = Instantiate(targetGraphic.material);
				targetGraphic.material = _instanceMaterial;
            }

            // Starts with the graphic invisible, disabled and without a material.
            ResetState();
			
        }
        
        

        /// <summary>
        /// Fadein is routed to the overlay fade. Any other ID drives Transition.progress from 0 to
        /// 1 with the configured gradient texture, duration and easing.
        /// </summary>
        public void TransitionIn(TransitionEffect effectID, int volumeIndex, Action callbackAction)
        {

            if (effectID == TransitionEffect.Fadein)
            {
                FadeIn(volumeIndex, callbackAction);
                return;
            }

            // Find returns the first entry with this ID, so duplicates after it are ignored. If no
            // entry exists, a warning is logged and callbackAction is never invoked.
            var effect = effects.Find(x => x.effectID == effectID);
            if (effect == null)
            {
                Debug.LogWarning("Effect not configured " + effectID);
                return;
            }
            
            // Snaps progress back to 0 before the tween, so a value left at 1 by an earlier
            // transition does not show for a frame.
            _transition.progress.Override(0);
            _transition.gradientTex.Override(effect.texture);

			// The getter returns a constant 0, so the tween starts at 0 whatever the current
			// progress is.
			DOTween.To(() => 0f, value =>
			{
				_transition.progress.Override(value);
			},1f, effect.duration).SetEase(effect.easing).OnComplete(()=>
			{
				callbackAction?.Invoke(); 
			});

			_isTransitionIn = true;
        }

        private void FadeIn(int volumeIndex, Action callbackAction)
        {
            var effect = effects.Find(x => x.effectID == TransitionEffect.Fadein);
            if (effect == null)
            {
                Debug.LogWarning($"Effect not configured: FadeIn ");
                return;
            }

            // Index 0 selects _overlay; every other value, such as 1 or -1, selects
            // _overlaySecond.
            var targetOverlay = volumeIndex == 0 ? _overlay : _overlaySecond;
            
            targetOverlay.intensity.Override(0);
			
            DOTween.To(() => 0f, value =>
            {
	            targetOverlay.intensity.Override(value);
            }, 1f, effect.duration).SetEase(effect.easing).OnComplete(()=>
            {
	            callbackAction?.Invoke(); 
            });
        }

         /// <summary>
         /// Always uses the Fadeout configuration, whichever effect brought the screen in.
         /// Transition progress is cleared at once, then the chosen overlay's intensity tweens from
         /// 1 down to 0.
         /// </summary>
         public void TransitionOut(int volumeIndex, Action callbackAction = null)
         {
            var effect = effects.Find(x => x.effectID == TransitionEffect.Fadeout);
            if (effect == null)
            {
                Debug.LogWarning($"Effect not configured: Fadeout ");
                return;
            }

            _transition.progress.Override(0);
            
            var targetOverlay = volumeIndex == 0 ? _overlay : _overlaySecond;
            
             targetOverlay.intensity.Override(1);
             DOTween.To(() => 1f, value =>
            {
	            targetOverlay.intensity.Override(value);
            }, 0f, effect.duration).SetEase(effect.easing).OnComplete(()=>
            {
				callbackAction?.Invoke(); 
			});


		}
         
         /// <summary>
         /// Enables the graphic before branching. Fadein becomes an alpha fade to 1. Any other ID
         /// installs the configured texture on the instance material, prepares the graphic and
         /// sweeps _Cutoff from 0 to 1.02. The duration comes from the caller, not from the
         /// configuration.
         /// </summary>
         public void TransitionInDirection(TransitionGraphicEffect effectDirection, float duration, Action callbackAction = null, bool resetState = false)
         {
            if(targetGraphic == null)
			{
                return;
			}

             targetGraphic.enabled = true;
             if (effectDirection == TransitionGraphicEffect.Fadein)
             {
                 FadeInTransition(duration, callbackAction, resetState);
                 return;
             }
             
             var effect = transEffects.Find(x => x.effectID == effectDirection);
             if (effect == null)
             {
                 Debug.LogWarning($"Effect Transition not configured: TransitionIn ");
                 return;
             }
             
             SetTexture(effect.texture);
             SetMaterial();
             InitTransitionIn();
             
			DOTween.To(() => 0, value =>
			{
				SetProgress(value);
				
			}, 1.02f, duration).SetEase(effect.easing).SetUpdate(true).OnComplete(()=>
			{
                callbackAction?.Invoke();
                // Hides and resets the graphic only when the caller asks, and only after the
                // callback has run.
                if (resetState)
                {
                    ResetState();
                }
            });
         

         }
         
         /// <summary>
         /// Reverse of TransitionInDirection, but it does not set targetGraphic.enabled. The Fadein
         /// ID selects the alpha fade to 0 here.
         /// </summary>
         public void TransitionOutDirection(TransitionGraphicEffect effectDirection, float duration, Action callbackAction = null, bool resetState = false)
         {
             if(targetGraphic == null)
             {
                 return;
             }
             
             if (effectDirection == TransitionGraphicEffect.Fadein)
             {
                 FadeOutTransition(duration, callbackAction, resetState);
                 return;
             }
             
             var effect = transEffects.Find(x => x.effectID == effectDirection);
             if (effect == null)
             {
                 Debug.LogWarning($"Effect Transition not configured: TransitionIn ");
                 return;
             }
             
             SetTexture(effect.texture);
             // No InitTransitionIn call, so the sweep starts from the graphic's current alpha and
             // size.
             SetMaterial();
             
			DOTween.To(() => 1.02f, value =>
			{
				SetProgress(value);
				
			}, 0f, duration).SetEase(effect.easing).SetUpdate(true).OnComplete(()=>
			{
                callbackAction?.Invoke();
                // Unlike the in-direction sweep, this resets the graphic after every completed
                // sweep, whatever resetState is.
                ResetState();
            });
         }

         private void FadeInTransition(float duration, Action callbackAction, bool resetState = false)
         {
             FadeAnimation(1f, duration, callbackAction, resetState);
         }
         
         private void FadeOutTransition(float duration, Action callbackAction, bool resetState = false)
         {
             FadeAnimation(0f, duration, callbackAction, resetState);
         }
         
         /// <summary>
         /// Kills any running fade so that two tweens do not fight over alpha. The starting alpha
         /// is forced to 0 only for a fade-in without resetState. For example,
         /// FadeInTransition(0.5f, cb) snaps alpha to 0 and then tweens it to 1 over 0.5 s, while
         /// FadeOutTransition tweens from whatever alpha is current down to 0.
         /// </summary>
         private void FadeAnimation(float alpha, float duration, Action callbackAction, bool resetState = false)
         {
             transitionTween?.Kill();
             InitFadeAnim(resetState || alpha <= 0f);
             transitionTween = targetGraphic.DOFade(alpha, duration).SetUpdate(true).OnComplete(()=>
             {
                 callbackAction?.Invoke();
                 if (resetState)
                 {
                     ResetState();
                 }
             });
         }
         
         /***
          * TRANSITION UTILITY METHODS
          ***/
         private void InitTransitionIn()
         {
             // Without a CanvasScaler, progress, alpha and size are left as they are.
             if(canvasScaler == null)
			{
                return;
			}
             
             // Alpha is snapped to 1 with a zero-length DOFade, so only the _Cutoff sweep decides
             // what shows.
             SetProgress(0);
             targetGraphic.DOFade(1f,0).SetUpdate(true);
             // Makes the graphic 100 units larger than the reference resolution on each axis; for
             // example, 1920x1080 becomes 2020x1180.
             targetGraphic.GetComponent<RectTransform>().sizeDelta = new Vector2(canvasScaler.referenceResolution.x + 100, canvasScaler.referenceResolution.y + 100);
    
         }
         
         /// <summary>
         /// Clearing the material lets the fade draw without the cutoff shader. Both that and the
         /// resize are skipped when canvasScaler is null.
         /// </summary>
         private void InitFadeAnim(bool resetState = false)
         {
             if (!resetState)
             {
                 targetGraphic.DOFade(0f,0).SetUpdate(true);
             }

             
             if(canvasScaler == null)
             {
                 return;
             }
             
             targetGraphic.material = null;
             targetGraphic.GetComponent<RectTransform>().sizeDelta = new Vector2(canvasScaler.referenceResolution.x + 100, canvasScaler.referenceResolution.y + 100);
         }
         
         /// <summary>
         /// Restores scale and position, snaps alpha to 0, drops the material and disables the
         /// graphic. It runs at startup and after transitions.
         /// </summary>
         private void ResetState()
         {
             targetGraphic.rectTransform.localScale = Vector3.one;
             targetGraphic.rectTransform.anchoredPosition = Vector2.zero;
             targetGraphic.DOFade(0f,0).SetUpdate(true); 
             targetGraphic.material = null;
             targetGraphic.enabled = false;
         }
         
         /// <summary>
         /// The sweeps write 0 to 1.02 here; nothing is written when the instance material is null.
         /// </summary>
         private void SetProgress(float value)
         {
             if (_instanceMaterial == null)
             {
                 return;
             }
             
             _instanceMaterial.SetFloat("_Cutoff", value);
         }
         
		 private void SetTexture(Texture2D texture2D)
		 {
			 if (_instanceMaterial == null)
			 {
				 return;
			 }
             
			 _instanceMaterial.SetTexture("_TransitionTex",texture2D);
		 }
         
         private void SetMaterial()
         {
             // Reattaches the instance material, because fades and ResetState set the graphic's
             // material to null.
             targetGraphic.material = _instanceMaterial;
         }

         /// <summary>
         /// One entry per TransitionEffect for the volume-based transitions; duration is taken from
         /// here.
         /// </summary>
         [Serializable]
         public class TransitionEffectConfiguration
         {
             
         	 public TransitionEffect effectID;
         	 public Texture2D texture;
         	 public Ease easing;
         	 public float duration;
         }
         
         /// <summary>
         /// Directional sweep configuration. It has no duration because callers pass one in.
         /// </summary>
         [Serializable]
         public class TransitionGraphic
         {
             public TransitionGraphicEffect effectID;
             public Texture2D texture;
             public Ease easing;
         }

         


		
    }

}
