using System;
using System.Collections;
using MoreMountains.Feedbacks;
using UnityEngine;
using UnityEngine.EventSystems;
using VContainer;

namespace NORDEVEX.UI
{
    /// <summary>
    /// On the settings back button: hovering moves the settings selection onto it, and a press
    /// plays its feedback before the screen is closed.
    /// </summary>
    public class UISettingsHoverButtonBack : MonoBehaviour, IPointerEnterHandler
    {
        [SerializeField]
        private MMFeedbacks feedback;

        private bool _playing;

        public void OnPointerEnter(PointerEventData eventData)
        {
            CoreLifetimeScope.SharedContainer.Resolve<IUISettingsController>().OnHoverButtonBack();
        }

        /// <summary>
        /// Plays the feedback, then calls onComplete once it has run (in real time, so it also
        /// works while the game is paused). Presses during the feedback are ignored.
        /// </summary>
        public void OnFeedback(Action onComplete)
        {
            if (_playing) return;
            if (feedback == null || !gameObject.activeInHierarchy)
            {
                onComplete?.Invoke();
                return;
            }
            StartCoroutine(PlayFeedback(onComplete));
        }

        IEnumerator PlayFeedback(Action onComplete)
        {
            _playing = true;
            feedback.PlayFeedbacks();
            yield return new WaitForSecondsRealtime(feedback.TotalDuration);
            _playing = false;
            onComplete?.Invoke();
        }

        void OnDisable()
        {
            _playing = false;
        }
    }
}
