/*
 * Runs a boss skill that fires one ground slash per weapon at points between the caster and its
 * target. After a wind-up, MainAction works out each slash's position and facing. It either stacks
 * every slash on one spot (Focus) or spreads them over an arc (Arc). It then takes a free pam
 * weapon and builds a DOTween sequence for that slash: indicator and optional shockwave, weapon
 * appear, whoosh, ground impact, weapon return and release. The AttackEmit mode sets the spacing:
 * Sequence waits in the coroutine between weapons, Random waits inside each sequence, and Burst
 * starts all sequences at once. _usingPam holds the weapons in flight so OnStop can restore them
 * on interrupt.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using NORDEVEX;
using DG.Tweening;
using Unity.Collections;
using Unity.Mathematics;
using UnityEngine;
using Random = UnityEngine.Random;

namespace NORDEVEX
{
    public class FBS_CleaveGround : FBS_WeaponSkill
    {
        public List<DValue<float>> delayFirstAttack;
        public AttackPositionPattern attackPositionPattern;
        public AttackEmit attackEmit;
        public List<DValue<ArcPatternConfig>> arcConfig;
        /// <summary>
        /// Added to the caster-to-target distance before it is clamped between CleaveDistanceMin
        /// and CleaveDistanceMax.
        /// </summary>
        public float cleaveDistanceAdjust;
        public List<DValue<float>> cleaveDistanceMin;
        public List<DValue<float>> cleaveDistanceMax;
        public List<DValue<float>> delayBetween;
        public List<DValue<float>> delayBetweenJitter;
        public List<DValue<OverrideSlashSettings>> overrideSlash;

        public CachedSlashAttack slashSettings;

        public ActionAnimConfigCombine anim;
    
        public GameObject indicatorPrefab;
        public GameObject muzzlePrefab;
        public GameObject impactPrefab;

        public AudioBundle appearSFX;
        public AudioBundle slashWhooshSFX;
        public AudioBundle hitGroundSFX;
        
        public float DelayFirstAttack => this.GetCurrentTieredValue(delayFirstAttack);
        public float CleaveDistanceMin => this.GetCurrentTieredValue(cleaveDistanceMin);
        public float CleaveDistanceMax => this.GetCurrentTieredValue(cleaveDistanceMax);
        public float DelayBetween => this.GetCurrentTieredValue(delayBetween);
        public float DelayBetweenJitter => this.GetCurrentTieredValue(delayBetweenJitter);
        public OverrideSlashSettings OverrideSlash => this.GetCurrentTieredValue(overrideSlash);
        public ArcPatternConfig ArcConfig => this.GetCurrentTieredValue(arcConfig);

        public bool hasPostEffect;
        public FBSS_ShockWave _shockWave;
        public float shockWaveDelayMod;
        /// <summary>
        /// A weapon is added when MainAction assigns it and removed by the last callback of its
        /// sequence, so it holds only slashes still in progress.
        /// </summary>
        readonly List<PamWeapon> _usingPam = new();
        
        protected override void OnInit()
        {
            base.OnInit();
            // The shockwave is bound to this skill here, before MainAction can launch it.
            _shockWave.Setup(this);
        }

        protected override void OnStop(bool isInterrupt)
        {
            base.OnStop(isInterrupt);
            _animationProvider.StopHoldingAnim();
            // Normal completion needs no cleanup here, because each sequence's final callback has
            // already unlocked and removed its weapon.
            if (isInterrupt)
            {
                foreach (var pam in _usingPam)
                {
                    pam.Attack.Hide();
                    pam.Mounted.Show();
                    pam.GetItemPlayer<BossMeleeWeapon>().StopSlash();
                    pam.IsLock = false;
                }
                _usingPam.Clear();
            }
        }

        protected override IEnumerator MainAction()
        {
            // The animation is stretched to the same length as the wait below, so the slashes
            // begin as the wind-up ends.
            _animationProvider.PlayAnimWithDuration(anim, DelayFirstAttack);
            
            yield return new WaitForSeconds(DelayFirstAttack);

            // This has to run before timing is read below, because it overwrites the anticipate
            // and attack speeds on the shared cached profile. The disappear speed is left
            // unchanged.
            DoOverrideSlashSettings(OverrideSlash);
            
            // Taken once, so every slash is measured from where the caster stood after the
            // wind-up, even if it moves later.
            var startPos = _transformProvider.Position;
            
            var timing = slashSettings.timingProfileCached;
            // For example, anticipate 0.3, attack 0.2 and disappear 0.4 give 0.5 to the hit and
            // 0.9 for the full slash.
            var slashAttackDuration = timing.anticipateSpeed + timing.attackSpeed;
            var slashFullDuration = slashAttackDuration + timing.disappearSpeed;

            for (int i = 0; i < WeaponCount; i++)
            {
                // The target is read again for each weapon, so in Sequence mode later slashes
                // follow a moving target.
                var mainDirection = _targetProvider.GetTargetPosition() - startPos;
                var mainMag = mainDirection.magnitude;
                mainDirection = mainDirection.normalized;
                
                // For example, a target 6 away with adjust 1, min 3 and max 5 gives a cleave
                // distance of 5.
                var cleaveDist = Mathf.Clamp(mainMag + cleaveDistanceAdjust, CleaveDistanceMin, CleaveDistanceMax);
                var customDir = CustomDirection(mainDirection, i);
                var rot = Quaternion.LookRotation(customDir);
                var attackPos = CustomAttackPosition(startPos, cleaveDist, mainDirection, customDir);
                
                var pam = _weaponManager.GetFreePamWeapon();
                var pamPlayer = pam.GetItemPlayer<BossMeleeWeapon>();
                
                var jitter = DelayBetweenJitter;
                // For example, delay 0.2 with jitter 0.3 gives a raw range of -0.1 to 0.5. The
                // floor at zero turns that into 0 to 0.5.
                var betweenDelay = Mathf.Max(0, DelayBetween + _uRandom.NextFloat(-jitter, jitter));
                var indicatorDuration = slashAttackDuration;
                // In Random mode the slash is held back by betweenDelay inside its own sequence,
                // so the indicator is lengthened to last until the hit.
                if (attackEmit == AttackEmit.Random)
                {
                    indicatorDuration += betweenDelay;
                }
                
                // Registered before the sequence starts, so an interrupt at any point can hide the
                // weapon and unlock it.
                _usingPam.Add(pam);
                pam.Attack.SetDamage(WeaponDamage);
                
                // The first callback fires as soon as the sequence starts, showing where the slash
                // will land.
                var seq = CreateSafeSequence()
                    .AppendCallback(() =>
                    {
                        if (hasPostEffect)
                        {
                            _shockWave.indicatorDuration = indicatorDuration;
                            // The shockwave delay matches the extra shockWaveDelayMod added before
                            // the ground impact below.
                            _shockWave.SetDelay(indicatorDuration + shockWaveDelayMod);
                            StartSafeCoroutine(_shockWave.Launch(attackPos, rot));
                        }
                        SSOSpawner.SpawnIndicatorEntity(indicatorPrefab, attackPos, Quaternion.identity, indicatorDuration, 1);
                    });
                
                if (attackEmit == AttackEmit.Random)
                {
                    seq.AppendInterval(betweenDelay);
                }

                seq.AppendCallback(() =>
                    {
                        pamPlayer.SetSlashCurve(slashSettings);
                        pamPlayer.SlashAttack(attackPos, rot);
                            
                        pam.Mounted.Show();
                        pam.ToAttackWeapon(WeaponFadeIn, PamTransitionMode.Dissolve);
                        pamPlayer.TurnOffCastingEntity();

                        // Point 0 of the slash curve is its start in the weapon's local space. It
                        // is moved into world space to place the muzzle effect.
                        var localPos = slashSettings.slashCurveCached.Sample(0);
                        var worldPos = pamPlayer.XTrans.MultiplyPoint3x4(localPos);
                        
                        SSOSpawner.SpawnImpactEntity(muzzlePrefab, worldPos, rot);
                        
                        SoundPlayer.PlayThrottledSFXSound(appearSFX, .25f);
                    })
                    .AppendInterval(timing.anticipateSpeed)
                    .AppendCallback(() =>
                    {
                        SoundPlayer.PlayThrottledSFXSound(slashWhooshSFX);
                    })
                    .AppendInterval(timing.attackSpeed + shockWaveDelayMod)
                    .AppendCallback(() =>
                    {
                        // The impact lands attackSpeed plus shockWaveDelayMod after the whoosh, in
                        // step with the shockwave delay.
                        SSOSpawner.SpawnImpactEntity(impactPrefab, attackPos, rot);
                        SoundPlayer.PlayThrottledSFXSound(hitGroundSFX);
                        
                        pam.ToMountedWeapon(WeaponFadeOut, PamTransitionMode.Dissolve);
                    })
                    .AppendInterval(timing.disappearSpeed)
                    .AppendCallback(() =>
                    {
                        // Returns the weapon to the free pool and drops it from the interrupt
                        // list.
                        pam.IsLock = false;
                        _usingPam.Remove(pam);
                    });
                
                // Only Sequence mode waits here, and it skips the wait after the last weapon.
                // Burst and Random start every sequence in the same frame.
                if (attackEmit == AttackEmit.Sequence && i < WeaponCount - 1)
                {
                    yield return new WaitForSeconds(betweenDelay);
                }
            }
            
            // Waits out the anticipate, attack and disappear time of the last slash started before
            // the skill reports completion.
            yield return new WaitForSeconds(slashFullDuration);
            Complete();
        }
        
        /// <summary>
        /// Focus gives every weapon the main direction. Arc spreads the weapons by index across
        /// ArcConfig.arc. Any other value throws.
        /// </summary>
        Vector3 CustomDirection(Vector3 mainDirection, int index) => attackPositionPattern switch
        {
            AttackPositionPattern.Focus => mainDirection,
            AttackPositionPattern.Arc => mainDirection.SpreadedDirectionInArc(ArcConfig.arc, index, WeaponCount),
            _ => throw new ArgumentOutOfRangeException()
        };

        /// <summary>
        /// In Arc, the points lie on a circle of radius anchor around a pivot dist minus anchor
        /// along the main direction. For example, dist 5 and anchor 2 put the pivot 3 out and each
        /// point 2 beyond it. With anchor 0, all slashes share one point.
        /// </summary>
        Vector3 CustomAttackPosition(Vector3 attackPos, float dist, Vector3 mainDir, Vector3 customDir) => attackPositionPattern switch
        {
            AttackPositionPattern.Focus => attackPos + dist * mainDir,
            AttackPositionPattern.Arc => attackPos + (dist - ArcConfig.anchor) * mainDir + ArcConfig.anchor * customDir,
            _ => throw new ArgumentOutOfRangeException()
        };

        /// <summary>
        /// These writes go into the cached profile on slashSettings, so they stay in place for
        /// later casts and for any other reader of that object.
        /// </summary>
        void DoOverrideSlashSettings(OverrideSlashSettings settings)
        {
            slashSettings.timingProfileCached.anticipateSpeed = settings.anticipateTime;
            slashSettings.timingProfileCached.attackSpeed = settings.attackTime;
        }
        
        [Serializable]
        public class OverrideSlashSettings
        {
            public float anticipateTime;
            public float attackTime;
        }

        public enum AttackPositionPattern
        {
            Focus,
            Arc,
        }

        public enum AttackEmit
        {
            Sequence,
            Burst,
            Random,
        }

        [Serializable]
        public struct ArcPatternConfig
        {
            public float arc;
            public float anchor;
        }
    }
}
