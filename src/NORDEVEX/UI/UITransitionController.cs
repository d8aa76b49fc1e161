using System;
using UnityEngine;
using VContainer;

namespace NORDEVEX.UI
{
    /// <summary>
    /// Covers the inventory screen with the screen transition before the next floor loads; the
    /// game manager clears it again once the floor has started.
    /// </summary>
    public class UITransitionController : MonoBehaviour
    {
        [SerializeField] private TransitionEffect effect;
        [SerializeField] private int volumeIndex;

        private ITransitionManager _transitionManager;
        private bool _isTransitioning;

        /// <summary>
        /// Ignored while a transition from here is still running, so the callback runs once.
        /// </summary>
        public void TransitionIn(Action callback)
        {
            if (_isTransitioning) return;
            _isTransitioning = true;

            _transitionManager ??= CoreLifetimeScope.SharedContainer.Resolve<ITransitionManager>();
            _transitionManager.TransitionIn(effect, volumeIndex, () =>
            {
                if (!_isTransitioning) return;
                _isTransitioning = false;
                callback?.Invoke();
            });
        }

        /// <summary>
        /// Drops a pending transition when the screen closes, so its callback no longer runs.
        /// </summary>
        public void CleanUp()
        {
            _isTransitioning = false;
        }
    }
}
