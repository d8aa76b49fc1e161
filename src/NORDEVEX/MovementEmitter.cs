/*
 * Fires Emit at roughly fixed travel intervals of an IMovementUpdate component on the same
 * GameObject. Start finds the mover and subscribes to OnMovement. Each movement event subtracts
 * the distance travelled since the last event from a countdown, and emits once when the countdown
 * drops below zero. MovementSFXEmitter turns each emission into a character sound resolved from
 * the shared container.
 */
using VContainer;
using UnityEngine;
using System;

namespace NORDEVEX
{
    public abstract class MovementEmitter : MonoBehaviour
    {
        [Header("Movement Configuration")]
        [SerializeField] private float emitDistance = 1f;
        [SerializeField] private float emitDistanceJitter = .5f;
        [SerializeField] private Vector3 rotateAxis = Vector3.zero;

        private IMovementUpdate _mover;
        private Vector3 _lastPosition;
        private float _totalDist = 0;
        private float _lastEmitTime = 0;

        /// <summary>
        /// Returns the first match in GetComponents order, so any later movers on the object are
        /// ignored.
        /// </summary>
        private IMovementUpdate FindMover()
        {
            // Iterate through components on this game object to find an IMovementUpdate
            foreach (var l in GetComponents<Component>())
            {
                if (l is IMovementUpdate movementUpdate) return movementUpdate;
            }
            return null;
        }

        protected virtual void Start()
        {
            _mover = FindMover();
            if (_mover == null)
            {
                Debug.LogError("Can't find target mover.");
                return;
            }
            _mover.OnMovement += HandleMovement;
            _lastPosition = _mover.MovementTransform != null ? _mover.MovementTransform.position : Vector3.zero;
            _totalDist = 0;
        }

        private void OnDestroy()
        {
            if (_mover != null) _mover.OnMovement -= HandleMovement;
        }

        private void HandleMovement()
        {
            var t = _mover.MovementTransform;
            var cPos = t.position;
            var dist = Vector3.Distance(cPos, _lastPosition);
            // _totalDist counts down from zero, so the first movement that covers any distance
            // emits at once.
            _totalDist -= dist;
            _lastPosition = cPos;
            if (_totalDist < 0)
            {
                // Resets to a random span. With the defaults 1 and 0.5, the next emission comes
                // after 0.5 to 1.5 units, and one long step emits only once.
                _totalDist = emitDistance + UnityEngine.Random.Range(-emitDistanceJitter, emitDistanceJitter);
              
                var mRot = t.rotation * Quaternion.Euler(rotateAxis);
                Emit(cPos, mRot);
            }
        }

        protected virtual void Emit(Vector3 pos, Quaternion rot)
        {
        }
    }

    public class MovementSFXEmitter : MovementEmitter
    {
        [SerializeField] private CharacterSoundID soundID;
        private ICharacterActor _characterActor;
        
        protected override void Start()
        {
            base.Start();
            // Resolved after base.Start, so CoreLifetimeScope must already hold an instance by
            // then.
            _characterActor = CoreLifetimeScope.SharedContainer.Resolve<ICharacterActor>();
        }

        protected override void Emit(Vector3 pos, Quaternion rot)
        {
            _characterActor.PlayCharacterSound(soundID);
        }
    }
}
