/*
 * Keeps a looping attack animation going while shots keep coming, and rotates shots through
 * several barrel mounts. Each ResetState call refills a countdown, turns the attack bool on once
 * and fires the reset trigger. Update counts that countdown down each frame and turns the bool off
 * when it runs out. RotationModifier eases toward 0 while shooting and toward 1 when idle.
 */
using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    public class LoopingRangedWeaponController : RangedWeaponController
    {
        [SerializeField] private float inactiveDelayTime = 0.25f;
        [SerializeField] private float rotationTransitionSpeed = 0.35f;
        [SerializeField] private List<Transform> projectileMountingTransforms;

        private float _inactiveTimer;
        private bool _shooting;
        private int _barrelIndex;
        private float _rotationModifier;

        private bool IsShooting => _shooting;

        private float InactiveTimer => _inactiveTimer;

        public override Transform ProjectileMountingTransform
        {
            get
            {
                // With zero or one mount the index is held at 0 rather than cycled.
                if (projectileMountingTransforms.Count <= 1)
                {
                    _barrelIndex = 0; 
                    return projectileMountingTransforms[_barrelIndex];
                }
                
                // Every read moves to the next barrel, so starting from 0 with three mounts the
                // reads return 1, 2, 0, 1.
                _barrelIndex = (_barrelIndex + 1) % projectileMountingTransforms.Count;

                return projectileMountingTransforms[_barrelIndex];
            }
        }

        public override void ResetState()
        {
            // Each call refills the timer, so calls spaced closer than inactiveDelayTime (0.25s by
            // default) keep the loop running without a gap.
            _inactiveTimer = inactiveDelayTime;
            if (!_shooting)
            {
                _shooting = true;
                Animator.SetBool(AttackID, true);
            }
            Animator.SetTrigger(ResetID);
        }

        public override void SetAttackState()
        {
            Animator.SetTrigger(Attack_2_ID);
        }

        private void Update()
        {
            _inactiveTimer -= Time.deltaTime;

            if (_inactiveTimer <= 0)
            {
                if (_shooting)
                {
                    _shooting = false;
                    Animator.SetBool(AttackID, false);
                }
            }
        }

        public override bool HasRotationOverride => true;

        public override float RotationModifier
        {
            get
            {
                if (_shooting)
                {
                    // The value only changes when this getter is read. At 0.35 per second, going
                    // from 1 to 0 takes about 2.9 seconds of reads.
                    _rotationModifier = Mathf.Clamp01(_rotationModifier - rotationTransitionSpeed * Time.deltaTime);
                }
                else
                {
                    _rotationModifier = Mathf.Clamp01(_rotationModifier + rotationTransitionSpeed * Time.deltaTime);
                }

                return _rotationModifier;
            }
        }
    }
}
