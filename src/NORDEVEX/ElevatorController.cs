using System;
using System.Collections;
using UnityEngine;
using VContainer;

namespace NORDEVEX
{
    /// <summary>
    /// The elevator of a floor, where the hero starts it. SetMove puts the hero on it and runs its
    /// arrival; OnReady fires once it has arrived, and the stage controller forwards that as the
    /// stage's own OnReady.
    /// </summary>
    public class ElevatorController : MonoBehaviour
    {
        [SerializeField] private float moveDuration = 1f;

        private Coroutine _moveRoutine;

        public event Action OnReady;

        /// <summary>
        /// False once a listener is added, so a reused elevator is not subscribed twice.
        /// </summary>
        public bool CanAddEvent()
        {
            return OnReady == null;
        }

        public void ResetData()
        {
            if (_moveRoutine != null) StopCoroutine(_moveRoutine);
            _moveRoutine = null;
        }

        public void SetMove()
        {
            ResetData();
            CoreLifetimeScope.SharedContainer.Resolve<IHeroPositionProvider>().SetTargetPosition(transform.position);
            _moveRoutine = StartCoroutine(MoveRoutine());
        }

        private IEnumerator MoveRoutine()
        {
            yield return new WaitForSeconds(moveDuration);
            _moveRoutine = null;
            OnReady?.Invoke();
        }
    }
}
