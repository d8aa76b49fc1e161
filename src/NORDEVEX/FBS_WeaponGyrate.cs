/*
 * Runs a spinning weapon attack: the caster rises, and each of its first WeaponCount free weapons
 * becomes an attack weapon orbiting the caster on its own jittered circle, while the caster moves
 * forward until near the target. MainAction runs the fly-in, then Spin, then a descent alongside
 * FadeOut before Complete. Spin adds one SpinInfo per orbiting weapon to the shared spins list and
 * enables them after delaySpin; OnUpdate then advances each enabled spin every frame and carries
 * its attack weapon along. OnStop and OnShutdown clear the list, and the looping sound is tracked
 * by an ID in which -1 means none.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

namespace NORDEVEX
{
    public class FBS_WeaponGyrate : FBS_WeaponSkill
    {
        #region Fields

        /// <summary>
        /// Shared by Spin, OnUpdate and FadeOut; only Spin fills it, and stop and shutdown empty
        /// it.
        /// </summary>
        private readonly List<SpinInfo> spins = new List<SpinInfo>();

        public List<DValue<float>> spinDuration;
        public float delaySpin;
        public List<DValue<float>> minDistToTarget;
        public List<DValue<float>> chaseSpeed;
        /// <summary>
        /// When set, each spin has a one-in-two chance of being turned 180 degrees about its
        /// forward axis.
        /// </summary>
        public bool useFlip = false;

        public PamTransitionMode weaponFadeInMode;
        public List<DValue<float>> spinAngleJitter;
        public List<DValue<float>> spinSpeedUpDuration;
        public List<DValue<float>> spinSpeed;
        public List<DValue<float>> spinSpeedJitter;
        public List<DValue<float>> radiusBase;
        public List<DValue<float>> radiusJitter;

        /// <summary>
        /// Each orbit centre, relative to the caster, is pivotBase plus a random per-axis offset
        /// within plus or minus pivotJitter.
        /// </summary>
        public Vector3 pivotBase;
        public Vector3 pivotJitter;
        /// <summary>
        /// OnUpdate rotates each spin object about this axis in its local space, and the orbit
        /// follows because the position is derived from the resulting forward.
        /// </summary>
        public Vector3 localSpinAxis;

        public float trailFadeIn;
        public float trailFadeOut;

        // Assets
        public float flyInDuration;
        public float flyOutDuration;
        public float flyHeight;
        public ActionAnimConfigCombine animConfig;
        public GameObject spinAttackPrefab;
        public AudioBundle gyrateSFX;
        public FBSS_VerticalMove _verticalMove;

        /// <summary>
        /// Turns on UpdateCasterPosition; MainAction sets it false and Spin sets it true once the
        /// spins begin.
        /// </summary>
        private bool chaseTarget;
        /// <summary>
        /// Holds -1 when no sound is tracked, and both StopSound and PauseSound check for that.
        /// </summary>
        private int gyrateSFX_ID;
        #endregion

        #region Property

        public float SpinDuration => GetCurrentTieredValue(spinDuration);
        public float MinDistToTarget => GetCurrentTieredValue(minDistToTarget);
        public float ChaseSpeed => GetCurrentTieredValue(chaseSpeed);
        public float SpinAngleJitter => GetCurrentTieredValue(spinAngleJitter);
        public float SpinSpeedUpDuration => GetCurrentTieredValue(spinSpeedUpDuration);
        public float SpinSpeed => GetCurrentTieredValue(spinSpeed);
        public float SpinSpeedJitter => GetCurrentTieredValue(spinSpeedJitter);
        public float RadiusBase => GetCurrentTieredValue(radiusBase);
        public float RadiusJitter => GetCurrentTieredValue(radiusJitter);
        #endregion
        #region Lifecycle

        protected override void OnInit()
        {
            base.OnInit();
            _verticalMove.Setup(this);
        }

        protected override void OnPause(bool isPause)
        {
            PauseSound(isPause);
        }

        /// <summary>
        /// Projectiles are queued for cleaning and the spins list is cleared on every stop;
        /// animation, sound, height and weapon remounting are undone here only on interrupt, since
        /// a normal run handles them in FadeOut and the descent.
        /// </summary>
        protected override void OnStop(bool isInterrupt)
        {
            base.OnStop(isInterrupt);
            SSOSpawner.AddToClean(SSObjectTag.Projectile);
            spins.Clear();
            if (!isInterrupt) return;
            _animationProvider.CancelAnimation();
            StopSound();
            _verticalMove.Reset();
            ToMountedWeaponAll(WeaponFadeOut);
        }

        protected override void OnShutdown()
        {
            base.OnShutdown();
            _verticalMove.Reset();
            spins.Clear();
            StopSound();
        }

        protected override void OnUpdate(bool isExecuting)
        {
            base.OnUpdate(isExecuting);
            if (!isExecuting) return;
            if (chaseTarget) UpdateCasterPosition();
            foreach (SpinInfo spin in spins)
            {
                if (!spin.shouldUpdate) continue;
                // Transform.Rotate takes degrees, so speed is degrees per second: 360 at a 0.016 s
                // frame turns about 5.76 degrees.
                spin.trans.Rotate(localSpinAxis, spin.speed * Time.deltaTime, Space.Self);
                Quaternion lookAt = spin.trans.rotation;
                // The position is rebuilt from the caster every frame, so spins follow it: the
                // orbit centre is the caster plus offset, and the spin sits radius units along its
                // rotated forward.
                spin.trans.position = (_transformProvider.Position + spin.offset) + (lookAt * (spin.radius * Vector3.forward));
                spin.pam.Attack.SetPosition(spin.trans.position).SetRotation(lookAt);
            }
        }

        private void UpdateCasterPosition()
        {
            Vector3 toMove = _transformProvider.Position - _targetProvider.GetTargetPosition();
            // Squared lengths avoid a square root; with MinDistToTarget 3 the caster stops once
            // its flattened distance is under 3, or 9 squared.
            if (toMove.ToPinnedY().sqrMagnitude < MinDistToTarget * MinDistToTarget) return;
            // The caster advances along its own facing at ChaseSpeed per second, not along the
            // vector to the target.
            Vector3 dir = _transformProvider.Rotation * Vector3.forward;
            float len = ChaseSpeed * Time.deltaTime;
            _transformProvider.Position += dir * len;
        }

        #endregion
        #region Logic

        protected override IEnumerator MainAction()
        {
            chaseTarget = false;
            // 蓄力动画
            _animationProvider.PlayAnimWithDuration(animConfig, flyInDuration + delaySpin);
            yield return StartSafeCoroutine(_verticalMove.IMove(flyInDuration, flyHeight));
            yield return Spin();
            yield return ParallelCoroutine(_verticalMove.IMove(flyOutDuration, 0), FadeOut());
            Complete();
        }

        private IEnumerator Spin()
        {
            // Loops over every managed weapon and stops at the first with no free weapon; for the
            // first WeaponCount hasSFX is true and they orbit, while the rest are dissolved out
            // and their attack form hidden.
            for (var i = 0; i < _weaponManager.WeaponCount; i++)
            {
                bool hasSFX = i < WeaponCount;
                PamWeapon pamWeapon = _weaponManager.GetFreePamWeapon();
                if (pamWeapon == null)
                {
                    break;
                }
                if (hasSFX)
                {
                    float radius = RadiusBase + _uRandom.NextFloat(-RadiusJitter, +RadiusJitter);
                    float speed = SpinSpeed + _uRandom.NextFloat(-SpinSpeedJitter, +SpinSpeedJitter);
                    // Tilt is spread evenly across plus or minus SpinAngleJitter: with 3 weapons
                    // and jitter 20 it gives -20, 0 and 20; Max(1, …) avoids division by zero, so
                    // a single weapon gets -jitter.
                    Quaternion rotationOffset = Quaternion.AngleAxis(Mathf.Lerp(
                        -SpinAngleJitter, SpinAngleJitter,
                        (float)i / Mathf.Max(1, WeaponCount - 1)), Vector3.right);
                    // Even spread around the vertical axis: with 3 weapons the angles are 0, 120
                    // and 240.
                    Quaternion spreadRot = Quaternion.AngleAxis(i * 360f / WeaponCount, Vector3.up);
                    Quaternion flipRot = useFlip && _uRandom.NextFloat(0, 1f) < 0.5f
                        ? Quaternion.AngleAxis(180f, Vector3.forward)
                        : Quaternion.identity;
                    Quaternion spinQuat = rotationOffset * spreadRot * flipRot;
                    Vector3 offset = pivotBase + new Vector3(
                        _uRandom.NextFloat(-pivotJitter.x, pivotJitter.x),
                        _uRandom.NextFloat(-pivotJitter.y, pivotJitter.y),
                        _uRandom.NextFloat(-pivotJitter.z, pivotJitter.z));
                    Vector3 pos = _transformProvider.Position + offset + spinQuat * (radius * Vector3.forward);
                    SSGameObject spinAttack = SSOSpawner.SpawnProjectileGameObject(spinAttackPrefab, pos, spinQuat);
                    ParticleSystem[] pss = spinAttack.value.GetComponentsInChildren<ParticleSystem>();
                    spins.Add(new SpinInfo
                    {
                        trans = spinAttack.value.transform,
                        radius = radius,
                        speed = speed,
                        offset = offset,
                        pss = pss,
                        pam = pamWeapon,
                        shouldUpdate = false
                    });
                    // The spin object stays inactive, and shouldUpdate false, until delaySpin has
                    // passed.
                    spinAttack.value.gameObject.SetActive(false);
                    pamWeapon.Attack.SetDamage(WeaponDamage);
                    pamWeapon.Attack.SetPosition(pos).SetRotation(spinQuat).ResetScale();
                    pamWeapon.ToAttackWeapon(WeaponFadeIn, weaponFadeInMode);
                }
                else
                {
                    pamWeapon.Mounted.DOHide(WeaponFadeIn, PamTransitionMode.Dissolve);
                    pamWeapon.Attack.Hide();
                }
            }

            yield return new WaitForSeconds(delaySpin);
            chaseTarget = true;
            foreach (SpinInfo spin in spins)
            {
                spin.shouldUpdate = true;
                spin.trans.gameObject.SetActive(true);
                // Each spin's speed ramps from 0 to its rolled value over SpinSpeedUpDuration,
                // with the tween writing back into the same SpinInfo that OnUpdate reads.
                KillOnStop(DOVirtual.Float(0, spin.speed, SpinSpeedUpDuration, sp => { spin.speed = sp; }));
                FadeInSpin(spin);
            }

            // The sound loops, and its ID is kept so StopSound and PauseSound can reach it.
            gyrateSFX_ID = SoundPlayer.PlayControllableSfxSoundAudioBundle(gyrateSFX, true, WeaponFadeIn, WeaponFadeOut);

            yield return new WaitForSeconds(SpinDuration);
            _animationProvider.StopHoldingAnim();
        }

        private IEnumerator FadeOut()
        {
            foreach (SpinInfo spin in spins)
            {
                FadeOutSpin(spin);
            }
            // Weapons return to mounted over twice the fade-out time, so WeaponFadeOut 0.5 means 1
            // s, and the coroutine waits that long.
            var duration = 2 * WeaponFadeOut;
            ToMountedWeaponAll(duration);
            StopSound();
            yield return new WaitForSeconds(duration);
        }

        private void FadeInSpin(SpinInfo spinInfo)
        {
            FadeParticle(spinInfo.pss, 0, 1, trailFadeIn);
        }

        private void FadeOutSpin(SpinInfo spinInfo)
        {
            FadeParticle(spinInfo.pss, 1, 0, trailFadeOut);
        }

        private void StopSound()
        {
            if (gyrateSFX_ID != -1)
            {
                SoundPlayer.StopSound(gyrateSFX_ID);
                gyrateSFX_ID = -1;
            }
        }

        private void PauseSound(bool value)
        {
            if (gyrateSFX_ID != -1)
            {
                SoundPlayer.PauseSound(gyrateSFX_ID, !value);
            }
        }

        #endregion
        #region HelperMethods

        /// <summary>
        /// A class rather than a struct, so the speed tween's writes and the shouldUpdate flag set
        /// in Spin reach the same object that OnUpdate iterates.
        /// </summary>
        private class SpinInfo
        {
            public bool shouldUpdate;
            public Transform trans;
            public PamWeapon pam;
            public float radius;
            public float speed;
            public Vector3 offset;
            public ParticleSystem[] pss;
        }

        #endregion
    }
}
