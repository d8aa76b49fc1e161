/*
 * Serializable tween setup for the pin and tag transforms: duration, pin-to-tag delay, lock and
 * unlock positions, and a shake that uses a DOTween RotateMode.
 */
using DG.Tweening;
using System;
using UnityEngine;

namespace NORDEVEX.UI
{
    [Serializable]
    public struct LockTagAnimationSetup
    {
        public Transform pinTransform;
        public Transform tagTransform;
        public float     duration;
        public float     delayBetweenPinAndTag;
        public Vector3 startLockPosition;
        public Vector3 targetUnlockPosition;

        /// <summary>
        /// The Header attribute labels this group in the Unity inspector.
        /// </summary>
        [Header("Shake Buy Button When Lock")] public float durationShake;
        public Vector3 targetRotate;
        public RotateMode rotateMode;
    }
}
