/*
 * Moves this object every LateUpdate toward the hero's camera tracking point plus an offset,
 * easing with a frame-rate-scaled lerp, then raises eventFollowTransformUpdated for listeners.
 * While the hero is dead it neither moves nor raises the event.
 */
using System;
using UnityEngine;

namespace NORDEVEX
{
    public class Follower : MonoBehaviour
    {
        [SerializeField] public Vector3 offset;
        [SerializeField] private float speed;

        private Vector3 _initialOffset;

        public Action eventFollowTransformUpdated;


        private Hero hero;

        public Vector3 StableOffset
        {
            get { return _initialOffset; }
        }

        public Vector3 Offset
        {
            get { return offset; }
            set
            {
                offset = value;
                
                // Setting Offset also replaces the stable copy, so StableOffset reflects only
                // values set through this property or in Awake.
                _initialOffset = value;
            }
        }

        private void Awake()
        {
            hero = FindObjectOfType<Hero>();
            // The starting offset is this object's own world position, not its distance from the
            // hero.
            offset = transform.position;
            _initialOffset = offset;
        }


        private void LateUpdate ()
        {
            if (hero.IsDie)
            {
                return;
            }

            // With speed 10 at 60 fps the factor is about 0.17, so each frame closes roughly a
            // sixth of the remaining gap.
            transform.position = Vector3.Lerp(transform.position, 
                hero.CameraTrackingPosition() + offset, 
                Time.deltaTime * speed
            );
            
            eventFollowTransformUpdated?.Invoke();
            
        }
    }
}
