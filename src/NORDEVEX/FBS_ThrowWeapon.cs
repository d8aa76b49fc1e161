/*
 * Runs a throwing attack: the caster rises, hides its mounted weapons, and after a delay fires one
 * projectile per weapon across an arc toward the target, then descends and completes. MainAction
 * drives the timing and starts Launch as a parallel coroutine whose delay lines up with the launch
 * animation's trigger event. Launch builds one LaunchData per weapon, shows ground indicators at
 * once, then for each spawns a damage entity and a visual projectile tweened along a straight or
 * arc path while spinning. On landing each spawns impact, remnant and sound, and may start
 * shock-wave, explosion or bounce sub-skills chosen by the postEffect flags.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

namespace NORDEVEX
{
    public class FBS_ThrowWeapon : FBS_WeaponSkill
    {
        #region Fields

        // Properties
        public List<DValue<float>> launchAngle;
        public List<DValue<float>> launchDistance;
        public List<DValue<float>> launchDistanceJitter;
        public List<DValue<float>> launchDelay;

        /// <summary>
        /// Added to the raised start point to give the spawn point for the projectiles, muzzle and
        /// indicators, while landing points are measured from the unshifted start point.
        /// </summary>
        public Vector3 launchPivotOffset;

        /// <summary>
        /// Rotated by each projectile's landing orientation and added to its landing point, so the
        /// visual projectile ends offset from where damage, impact and remnant appear.
        /// </summary>
        public Vector3 targetPivotOffset;
        public float projectileHitRadius;

        public MovePattern projectileMovePattern;
        /// <summary>
        /// When true, every projectile flies for ProjectileMoveDuration; otherwise each one's
        /// duration is its distance divided by its jittered speed.
        /// </summary>
        public bool isFixedProjectileMoveDuration;
        public List<DValue<float>> projectileMoveDuration;
        public List<DValue<float>> projectileSpeed;
        public List<DValue<float>> projectileSpeedJitter;
        public List<DValue<float>> projectileRotateSpeed;
        public List<DValue<float>> projectileRotateSpeedJitter;

        /// <summary>
        /// Final spin angle in degrees about the projectile's local right axis at landing; the
        /// remnant is spawned with this orientation too.
        /// </summary>
        public float remnantTargetRotation;
        public float remnantTargetRotationJitter;
        public ShakeConfig remnantShake;

        // Assets
        public ActionAnimConfigCombine prepareAnim;
        public ActionAnimConfigCombine launchAnim;

        public float flyInDuration;
        public float flyStayDuration;
        public float flyOutDuration;
        public float flyHeight;

        public GameObject concentrateFXPrefab;
        public GameObject muzzlePrefab;
        public GameObject projectilePrefab;
        public GameObject remnantPrefab;
        public GameObject impactPrefab;
        public GameObject indicatorPrefab;

        public AudioBundle energyChargeSFX;
        public AudioBundle throwWhooshSFX;
        public AudioBundle hitGroundSFX;
        public FBSS_VerticalMove _verticalMove;

        /// <summary>
        /// Bit flags, so any combination of ground effects may run at each landing.
        /// </summary>
        public PostEffectOnGround postEffect;
        public FBSS_ShockWave _shockWave;
        public FBSS_Explosion _explosion;
        public FBSS_Bounce _bounce;

        #endregion

        #region Properties

        /// <summary>
        /// Each read goes through GetCurrentTieredValue, so Launch reads these again for every
        /// projectile instead of caching them.
        /// </summary>
        public float LaunchAngle => GetCurrentTieredValue(launchAngle);
        public float LaunchDistance => GetCurrentTieredValue(launchDistance);
        public float LaunchDistanceJitter => GetCurrentTieredValue(launchDistanceJitter);
        public float LaunchDelay => GetCurrentTieredValue(launchDelay);
        public float ProjectileMoveDuration => GetCurrentTieredValue(projectileMoveDuration);
        public float ProjectileSpeed => GetCurrentTieredValue(projectileSpeed);
        public float ProjectileSpeedJitter => GetCurrentTieredValue(projectileSpeedJitter);
        public float ProjectileRotateSpeed => GetCurrentTieredValue(projectileRotateSpeed);
        public float ProjectileRotateSpeedJitter => GetCurrentTieredValue(projectileRotateSpeedJitter);

        #endregion

        #region Lifecycle

        /// <summary>
        /// The sub-components receive this skill here, before MainAction and Launch call into them.
        /// </summary>
        protected override void OnInit()
        {
            base.OnInit();
            _verticalMove.Setup(this);
            _shockWave.Setup(this);
            _explosion.Setup(this);
            _bounce.Setup(this);
        }

        /// <summary>
        /// Mounted weapons are shown again on every stop, but height is reset only on interrupt,
        /// because a normal run has already flown back to height 0 before Complete.
        /// </summary>
        protected override void OnStop(bool isInterrupt)
        {
            base.OnStop(isInterrupt);
            foreach (PamWeapon pamWeapon in _weaponManager.GetPamWeapons())
            {
                pamWeapon.Mounted.DOShow(WeaponFadeOut);
            }
            if (!isInterrupt) return;
            _verticalMove.Reset();
        }

        protected override void OnShutdown()
        {
            base.OnShutdown();
            _verticalMove.Reset();
        }

        #endregion

        #region Logic
        
        /// <summary>
        /// The fly-in, facing tween and weapon hiding start without being awaited; the method
        /// itself waits LaunchDelay, then flyStayDuration, then the whole descent.
        /// </summary>
        protected override IEnumerator MainAction()
        {
            _animationProvider.PlayAnim(prepareAnim);
            KillOnStop(DOLookTowardTarget(flyInDuration));
            StartSafeCoroutine(_verticalMove.IMove(flyInDuration, flyHeight));
            foreach (PamWeapon pamWeapon in _weaponManager.GetPamWeapons())
            {
                pamWeapon.Mounted.DOHide(WeaponFadeIn);
            }
            // This is the caster's current position raised by flyHeight, which is where the fly-in
            // ends, not where the caster stands now.
            var launchPoint = _transformProvider.Position + flyHeight * Vector3.up;
            // The launch animation starts only after LaunchDelay, so adding its trigger-event
            // duration makes the release coincide with that trigger.
            StartSafeCoroutine(Launch(launchPoint, LaunchDelay + launchAnim.GetTriggerEventDuration()));
            SSOSpawner.SpawnImpactGameObject(concentrateFXPrefab, launchPoint, Quaternion.identity);
            SoundPlayer.PlayThrottledSFXSound(energyChargeSFX);
            yield return new WaitForSeconds(LaunchDelay);
            _animationProvider.PlayAnim(launchAnim);
            yield return new WaitForSeconds(flyStayDuration);
            yield return StartSafeCoroutine(_verticalMove.IMove(flyOutDuration, 0f));
            Complete();
        }

        private IEnumerator Launch(Vector3 startPoint, float delay)
        {
            // The target is sampled once when the coroutine starts, so projectiles aim where the
            // target was before the delay.
            Vector3 targetPos = _targetProvider.GetTargetPosition();
            Vector3 toTarget = targetPos - _transformProvider.Position;
            var dir = toTarget.ToPinnedY();
            // One flattened direction per weapon, spread over LaunchAngle; the loop below indexes
            // it up to WeaponCount.
            Vector3[] launches = dir.normalized.MultipleDirectionInArc(LaunchAngle, WeaponCount);
            var launchPoint = startPoint + launchPivotOffset;
            var launchDataList = new List<LaunchData>(WeaponCount);
            for (var i = 0; i < WeaponCount; i++)
            {
                // Example: LaunchDistance 10 with jitter 2 gives a distance in [8, 12]; at speed 5
                // with no speed jitter the duration is 1.6 to 2.4 s, unless a fixed duration is
                // set.
                var launchJitter = _uRandom.NextFloat(-LaunchDistanceJitter, +LaunchDistanceJitter);
                var distance = LaunchDistance + launchJitter;
                var speedJitter = _uRandom.NextFloat(-ProjectileSpeedJitter, +ProjectileSpeedJitter);
                var speed = ProjectileSpeed + speedJitter;
                var moveDuration =
                    isFixedProjectileMoveDuration ? ProjectileMoveDuration : distance / speed;

                Vector3 targetPoint = startPoint.ToPinnedY() + distance * launches[i];
                // The landing point is clamped into the level layout before any direction or
                // length is derived from it.
                targetPoint = _levelLayoutProvider.ClampPosition(targetPoint);

                Vector3 resultVec = targetPoint - launchPoint;
                var groundDirection = resultVec.ToPinnedY();
                // The distance shrinks to the ground length actually reachable from the offset
                // spawn point, such as after clamping at an edge, while moveDuration keeps its
                // earlier value.
                distance = Mathf.Min(distance, groundDirection.magnitude);

                float targetAngleJitter =
                    _uRandom.NextFloat(-remnantTargetRotationJitter, +remnantTargetRotationJitter);
                float targetAngle = remnantTargetRotation + targetAngleJitter;
                float rotateSpeedJitter =
                    _uRandom.NextFloat(-ProjectileRotateSpeedJitter, +ProjectileRotateSpeedJitter);
                float rotateSpeed = ProjectileRotateSpeed + rotateSpeedJitter;
                // The start angle is back-computed so that spinning at rotateSpeed for the whole
                // flight ends exactly at targetAngle: targetAngle 90, rotateSpeed 180 and duration
                // 2 give initAngle -270.
                float initAngle = targetAngle - rotateSpeed * moveDuration;

                launchDataList.Add(new LaunchData
                {
                    distance = distance,
                    speed = speed,
                    duration = moveDuration,
                    targetPoint = targetPoint,
                    groundDirection = groundDirection.normalized,
                    launchLookAt = Quaternion.LookRotation(resultVec),
                    groundLookAt = Quaternion.LookRotation(groundDirection),
                    initAngle = initAngle,
                    targetAngle = targetAngle
                });
            }

            // Indicators appear immediately and last the delay plus the flight time, and their
            // length is the possibly shortened distance.
            foreach (LaunchData data in launchDataList)
            {
                SSOSpawner.SpawnIndicatorEntity(indicatorPrefab, launchPoint, data.groundLookAt,
                    delay + data.duration, 1f, new Unity.Mathematics.float2(data.distance));
            }

            yield return new WaitForSeconds(delay);
            // The muzzle faces the original toTarget vector, not any single projectile's
            // direction.
            SSOSpawner.SpawnImpactGameObject(muzzlePrefab, launchPoint, Quaternion.LookRotation(toTarget, Vector3.up));
            SoundPlayer.PlayThrottledSFXSound(throwWhooshSFX);
            
            foreach (LaunchData data in launchDataList)
            {
                // Damage is carried by a separate entity tagged Projectile and cleaned after the
                // flight duration; its bezier flag follows the same Arc pattern as the visual.
                SSOSpawner
                    .SpawnEntity(launchPoint, data.launchLookAt)
                    .SetDelayClean(data.duration)
                    .SetTag(SSObjectTag.Projectile)
                    .SafeSetComponentData<EnemyProjectileComponent>((ref EnemyProjectileComponent epc) =>
                    {
                        epc.damage = WeaponDamage;
                        epc.speed = data.speed;
                        epc.oneShot = true;
                        epc.startPosition = launchPoint;
                        epc.targetPosition = data.targetPoint;
                        epc.direction = data.groundDirection;
                        epc.bezier = projectileMovePattern == MovePattern.Arc;
                        epc.damageShape = DamageShape.Circle;
                        epc.radius = projectileHitRadius;
                    });
                // The visual starts at initAngle, and its end point adds targetPivotOffset rotated
                // by the landing orientation.
                Quaternion templateLookAt = data.groundLookAt * Quaternion.AngleAxis(data.initAngle, Vector3.right);
                Quaternion targetLookAt = data.groundLookAt * Quaternion.AngleAxis(data.targetAngle, Vector3.right);
                Vector3 targetPoint = data.targetPoint + targetLookAt * targetPivotOffset;
                SSGameObject p = SSOSpawner
                    .SpawnGameObject(projectilePrefab, launchPoint, templateLookAt)
                    .SetDelayClean(data.duration);
                // Movement (linear ease) and rotation are joined, so they share the duration, and
                // the callback runs once both finish.
                Sequence seq = CreateSafeSequence();
                seq.Append(DOMoveProjectile(p.value.transform, targetPoint, data.duration).SetEase(Ease.Linear));
                seq.Join(DOVirtual.Float(data.initAngle, data.targetAngle, data.duration, (angle) =>
                {
                    p.value.transform.rotation = data.groundLookAt * Quaternion.AngleAxis(angle, Vector3.right);
                }));
                seq.AppendCallback(() =>
                {
                    SSOSpawner.SpawnImpactEntity(impactPrefab, data.targetPoint, data.groundLookAt);
                    SoundPlayer.PlayThrottledSFXSound(hitGroundSFX);
                    // The remnant's lifetime comes from GetDelayCleanRemnant, and it shakes using
                    // the remnantShake settings.
                    DOShakeRotation(SSOSpawner
                            .SpawnGameObject(remnantPrefab, data.targetPoint, targetLookAt)
                            .SetDelayClean(GetDelayCleanRemnant()).value.transform, remnantShake);
                    // Only the bounce receives a damage value, the provider's projectile damage
                    // scaled by DamageScaling; shock wave and explosion get only position and
                    // orientation.
                    float toBeApplied = _damageProvider.DamageProjectile * DamageScaling;
                    if (HasPostEffect(PostEffectOnGround.ShockWave))
                    {
                        StartSafeCoroutine(_shockWave.Launch(data.targetPoint, data.groundLookAt));
                    }
                    if (HasPostEffect(PostEffectOnGround.Explosion))
                    {
                        StartSafeCoroutine(_explosion.Explode(data.targetPoint, data.groundLookAt));
                    }
                    if (HasPostEffect(PostEffectOnGround.Bounce))
                    {
                        StartSafeCoroutine(_bounce.Bounce(data.targetPoint, data.groundLookAt, toBeApplied));
                    }
                });
            }
        }

        /// <summary>
        /// Start is read when the tween is created, at the spawn point; Arc passes start.y as the
        /// height argument, and any other pattern throws.
        /// </summary>
        private Tweener DOMoveProjectile(Transform target, Vector3 end, float duration)
        {
            Vector3 start = target.position;
            switch (projectileMovePattern)
            {
                case MovePattern.Straight:
                    return target.DOMove(end, duration);
                case MovePattern.Arc:
                    return FBSS_Bounce.MoveProjectileInParabola(target, start, end, start.y, duration);
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private static Tweener DOShakeRotation(Transform target, ShakeConfig config)
        {
            return target.DOShakeRotation(
                config.duration, config.strength, config.vibrato, config.randomness, config.fadeOut, ShakeRandomnessMode.Full
            ).SetEase(config.ease);
        }

        /// <summary>
        /// Values begin at bit 1, so 0 means no effect; HasPostEffect needs every bit of its
        /// argument to be set.
        /// </summary>
        [Flags]
        public enum PostEffectOnGround
        {
             ShockWave = 1 << 1,
             Explosion = 1 << 2,
             Bounce = 1 << 3,
            
        }
        [Serializable]
        public struct ShakeConfig
        {
            public Ease ease;
            public float duration;
            public float strength;
            public int vibrato;
            public float randomness;
            public bool fadeOut;
        }

#endregion

        #region HelperMethods

        private struct LaunchData
        {
            public float distance;
            public float speed;
            public float duration;
            public Vector3 targetPoint;
            public Vector3 groundDirection;
            public Quaternion launchLookAt;
            public Quaternion groundLookAt;
            public float initAngle;
            public float targetAngle;
        }

        private bool HasPostEffect(PostEffectOnGround pe)
        {
            return (postEffect & pe) == pe;
        }
        /// <summary>
        /// Explosion wins when set, and the remnant lasts the explosion's delay; otherwise it lasts
        /// 0 with Bounce and 1 with neither.
        /// </summary>
        private float GetDelayCleanRemnant()
        {
            if (HasPostEffect(PostEffectOnGround.Explosion)) return _explosion.Delay;
            return HasPostEffect(PostEffectOnGround.Bounce) ? 0 : 1;
        }
        
        public enum MovePattern
        {
            Straight,
            Arc
        }

        #endregion
    }
}
