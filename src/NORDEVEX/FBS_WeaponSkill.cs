/*
 * Abstract base for weapon skills that exposes tiered weapon values, a combined damage multiplier,
 * and shared helpers for facing the target, fading particles and remounting weapons. Caster
 * services are filled through CasterProvider fields, and OnInit adds the level layout and hero
 * movement services from the shared container. On execute it can enable charge and start
 * MainAction, which subclasses override. While executing, each update can clear knock-back and
 * turn toward the target. On stop, charge and knock-back force are always cleared.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using VContainer;

namespace NORDEVEX
{
    public abstract class FBS_WeaponSkill : Skill
    {
        #region SERIALIZE FIELD
        public bool isCharge;
        public bool isPlayMainAction;
        public bool isRemoveKnockBackForceOnUpdate;
        public bool isLookTowardTarget;
        public List<DValue<int>> weaponCount;
        public List<DValue<float>> weaponFadeIn;
        public List<DValue<float>> weaponFadeOut;
        public List<DValue<float>> weaponDamage;
        #endregion

        #region CASTER PROVIDER
        [CasterProvider] protected ITransformProvider _transformProvider;
        [CasterProvider] protected ITargetProvider _targetProvider;
        [CasterProvider] protected IDamageProvider _damageProvider;
        [CasterProvider] protected IMovementProvider _movementProvider;
        [CasterProvider] protected IWeaponManagerProvider _weaponManager;
        [CasterProvider(isRequireLatest:false)] protected IAnimationProvider _animationProvider;
        [CasterProvider(isRequireLatest:false)] protected ITrailsProvider _trailsProvider;

        protected ILevelLayoutProvider _levelLayoutProvider;
        protected IHeroMovementProvider _heroMovementProvider;
        #endregion

        #region DUMMY FIELD
        public int WeaponCount => GetCurrentTieredValue(weaponCount, 0);
        public float WeaponFadeIn => GetCurrentTieredValue(weaponFadeIn, 0f);
        public float WeaponFadeOut => GetCurrentTieredValue(weaponFadeOut, 0f);

        public float WeaponDamage =>   
            GetCurrentTieredValue(weaponDamage, 0f) * TotalDamageMod;

        /// <summary>
        /// Example: DamageMod 1.2 and DamageScaling 0.5 give 1.2 * 1.5 = 1.8, so a tiered
        /// weaponDamage of 10 yields a WeaponDamage of 18.
        /// </summary>
        public float TotalDamageMod => _damageProvider.DamageMod * (1 + DamageScaling);
        #endregion


        protected override void OnInit()
        {
            _levelLayoutProvider =
                CoreLifetimeScope.SharedContainer.Resolve<ILevelLayoutProvider>();
            _heroMovementProvider =
                CoreLifetimeScope.SharedContainer.Resolve<IHeroMovementProvider>();
            
        }
        protected override void OnExecute()
        {
            if (isCharge)
            {
                _movementProvider.SetCharge(true);
            }
            if (isPlayMainAction)
            {
                StartSafeCoroutine(MainAction());
            }
        }
        protected override void OnUpdate(bool isExecuting)
        {
            // Nothing runs between executions, so knock-back removal and turning happen only while
            // the skill is executing.
            if(!isExecuting) return;
            if (isRemoveKnockBackForceOnUpdate)
            {
                _movementProvider.RemoveKnockBackForce();
            }
            if (isLookTowardTarget)
            {
                LookTowardTargetSmooth();
            }
        }
        
        protected override void OnStop(bool isInterrupt)
        {
            // Both are cleared on every stop, whether interrupted or not, even if isCharge was
            // never set.
            _movementProvider.SetCharge(false);

            _movementProvider.RemoveKnockBackForce();
        }
        protected virtual IEnumerator MainAction()
        {
            yield return null;
        }

        protected Tween FadeParticle(ParticleSystem[] particleSystems, float start, float end, float duration)
        {
            foreach (ParticleSystem ps in particleSystems)
            {
                // Sets the start alpha immediately, so particles don't show their old alpha before
                // the tween's first update.
                ps.SetAlphaColorOverLifetime(start);
            }
        
            // The returned tween is passed through KillOnStop, tying it to the skill's stop.
            return KillOnStop(DOVirtual.Float(start, end, duration,t =>
            {
                foreach (ParticleSystem ps in particleSystems)
                {
                    ps.SetAlphaColorOverLifetime(t);
                }
            }));
        }
        protected void LookTowardTargetSmooth(float speed = 5f)
        {
            var targetRotation = Quaternion.LookRotation(
                (_targetProvider.GetTargetPosition() - _transformProvider.Position).ToPinnedY());
            // The Slerp factor is speed * deltaTime, so at 60 fps with speed 5 each frame covers
            // about 8% of the remaining angle. The direction is flattened with ToPinnedY first.
            _transformProvider.Rotation = Quaternion.Slerp(
                _transformProvider.Rotation,
                targetRotation, 
                speed * Time.deltaTime);
        }
        
        protected Tweener DOLookTowardTarget(float duration)
        {
            // Start and end rotations are captured at call time, so a target that moves during the
            // tween is not followed.
            var startRot = _transformProvider.Rotation;
            var endRot = Quaternion.LookRotation(
                (_targetProvider.GetTargetPosition() - _transformProvider.Position).ToPinnedY());
            
            return DOVirtual.Float(0.0f, 1.0f, duration, (t) =>
            {
                _transformProvider.Rotation = Quaternion.Slerp(startRot, endRot, t);
            }).SetEase(Ease.OutCirc);
        }
        
        protected void ToMountedWeaponAll(float duration)
        {
            foreach (var pamWeapon in _weaponManager.GetPamWeapons())
            {
                pamWeapon.ToMountedWeapon(duration, PamTransitionMode.Dissolve);
                // Each weapon is also unlocked after its dissolve transition is started.
                pamWeapon.IsLock = false;
            }
        }
    }

}
