/*
 * Runs a boss skill that sends one projectile per weapon orbiting outward from the caster, then
 * drifting along a spiral. MainAction hides the mounted weapons and picks evenly spaced angles
 * with a random starting rotation and jittered target radii. It draws a line indicator for each,
 * waits delayBurst, then spawns the projectiles and a looping spin sound. OnUpdate moves every
 * projectile in allSpins each frame. Radius grows either by speed there or by a tween in
 * MainAction; orbiting stops once the target radius is reached and the spiral offset takes over.
 * Complete is scheduled on its own timer, separately from the CyclonicDuration wait that removes
 * the projectiles. spinSFX_ID tracks sound ids so pause, stop and shutdown can reach them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using NORDEVEX;
using DG.Tweening;
using Unity.Mathematics;
using UnityEngine;
using Random = Unity.Mathematics.Random;

namespace NORDEVEX
{
    public class FBS_Cyclonic : FBS_WeaponSkill
    {
        public List<DValue<float>> cyclonicDuration;
        public List<DValue<float>> cyclonicSpeed;

        public float startRadius;
        public List<DValue<float>> endRadius;
        public List<DValue<float>> endRadiusJitter;
        
        [Space]
        public bool radiusUpBySpeed;
        public List<DValue<float>> radiusUpSpeed;
        public List<DValue<float>> radiusUpDuration;

        public float delayBurst;
        public float delayComplete;
        
        public bool spinFollowCaster;
        public float spinOffsetY;
        public SpiralData spiralMove;
        public bool isDebugSpiralMove;
        public float debugSpiralLimit;
        
        public float indicatorDuration;
        public float indicatorAdjustLength;
        public bool dynamicIndicatorLength;
        public float fixedIndicatorLength;

        public ActionAnimConfigCombine anim;

        public GameObject indicatorPrefab;

        public GameObject muzzleFX;
        public GameObject projectileFX;
        public GameObject projectileFinishPrefab;

        public AudioBundle energyChargeSFX;
        public AudioBundle launchWhooshSFX;
        public AudioBundle spinSFX;
        
        public float CyclonicDuration => this.GetCurrentTieredValue(cyclonicDuration);
        public float CyclonicSpeed => this.GetCurrentTieredValue(cyclonicSpeed);
        public float EndRadius => this.GetCurrentTieredValue(endRadius);
        public float EndRadiusJitter => this.GetCurrentTieredValue(endRadiusJitter);
        public float RadiusUpSpeed => this.GetCurrentTieredValue(radiusUpSpeed);
        public float RadiusUpDuration => this.GetCurrentTieredValue(radiusUpDuration);
        
        readonly List<SpinObject> allSpins = new();
        /// <summary>
        /// Holds the ids of spin sounds that are playing. AddSound never stores -1.
        /// </summary>
        List<int> spinSFX_ID = new();
        
        protected override void OnUpdate(bool isExecuting)
        {
            base.OnUpdate(isExecuting);
            
            if (allSpins.Count <= 0)
                return;

            var deltaTime = Time.deltaTime;
            // The angle is fed to Sin and Cos, so CyclonicSpeed is radians per second. For
            // example, 3 at 60 fps turns about 0.05 rad per frame.
            var spinDelta = CyclonicSpeed * deltaTime;
            var radiusDelta = RadiusUpSpeed * deltaTime;
            
            foreach (var spin in allSpins)
            {
                // The position uses this spin's values from before this frame's changes, so those
                // changes show on the next frame.
                var pos = CalculateSpinPosition(spin.angle, spin.radius, spin.origin);

                if (radiusUpBySpeed)
                {
                    // The clamp stops growth exactly at the target. For example, radius 4.9 with
                    // delta 0.2 and target 5 gives 5, which also makes the check below pass.
                    spin.radius = Mathf.Clamp(spin.radius + radiusDelta, 0, spin.targetRadius);
                }

                // Once at its target radius, a spin stops orbiting and instead adds a spiral
                // offset driven by its own timer.
                if (spin.radius >= spin.targetRadius)
                {
                    pos += spiralMove.xzValue(spin.spiralTimer);
                    spin.spiralTimer += deltaTime;
                }
                else
                {
                    spin.angle += spinDelta;
                }

                spin.trans.position = pos;
            }
        }

        protected override void OnPause(bool isPause)
        {
            foreach (var id in spinSFX_ID)
            {
                if (id != -1)
                {
                    // Negative ids are skipped, and each tracked sound is given the inverse of
                    // isPause.
                    SoundPlayer.PauseSound(id, !isPause);
                }
            }
        }

        protected override void OnStop(bool isInterrupt)
        {
            base.OnStop(isInterrupt);
            
            // Runs on every stop, interrupted or not, to undo the hide at the start of MainAction.
            foreach (var pam in _weaponManager.GetPamWeapons())
            {
                pam.Mounted.DOShow(WeaponFadeOut);
            }
            
            if (isInterrupt)
            {
                // Queues Projectile-tagged objects for cleanup and empties allSpins so OnUpdate
                // stops moving them.
                SSOSpawner.AddToClean(SSObjectTag.Projectile);
                allSpins.Clear();
                StopAllSound();
            }
        }

        protected override void OnShutdown()
        {
            StopAllSound();
        }

        protected override IEnumerator MainAction()
        {
            foreach (var pam in _weaponManager.GetPamWeapons())
            {
                pam.Mounted.DOHide(WeaponFadeOut);
            }
            
            // A random fraction of a full turn rotates the whole ring. For example, 4 weapons with
            // 0.1 give angles of 0.1, 0.35, 0.6 and 0.85 turns.
            var randAngleZero = _uRandom.NextFloat(0, 1);
            var startPos = _transformProvider.Position;
            
            var weaponCount = WeaponCount;
            var spinTargetData = new List<SpinTargetData>(weaponCount);
            for (int i = 0; i < weaponCount; i++)
            {
                var angle = ((float)i / weaponCount + randAngleZero) * math.PI * 2;
                // For example, EndRadius 5 with jitter 1 picks a target between 4 and 6.
                var targetRadius = EndRadius + _uRandom.NextFloat(-EndRadiusJitter, EndRadiusJitter);
                spinTargetData.Add(new SpinTargetData()
                {
                    targetRadius = targetRadius,
                    angle = angle,
                });
            }

            foreach (var target in spinTargetData)
            {
                var rotation = Quaternion.AngleAxis(Mathf.Rad2Deg * target.angle, Vector3.up);
                // Rotating forward about Y gives (sin, 0, cos), the same direction
                // CalculateSpinPosition uses for this angle. The indicator therefore lines up with
                // its projectile's path.
                var pos = startPos + indicatorAdjustLength * (rotation * Vector3.forward);
                
                var indicatorLength = dynamicIndicatorLength ? target.targetRadius : fixedIndicatorLength;
                // The line is shortened by the same offset it starts from, so a dynamic line ends
                // at the target radius. For example, target 6 and adjust 1 give a line from 1 to
                // 6. Negative results become 0.
                indicatorLength = math.max(indicatorLength - indicatorAdjustLength, 0);
                
                SSOSpawner.SpawnIndicatorEntity(indicatorPrefab, pos, rotation, indicatorDuration, 0, new float2(indicatorLength));
            }

            SSOSpawner.SpawnImpactGameObject(muzzleFX, _transformProvider.Position, Quaternion.identity);
            SoundPlayer.PlayThrottledSFXSound(energyChargeSFX);
            
            _animationProvider.PlayAnimWithDuration(anim, delayBurst);
            
            yield return new WaitForSeconds(delayBurst);
            
            SoundPlayer.PlayThrottledSFXSound(launchWhooshSFX);
            // A -1 id is ignored by AddSound.
            int sfxID = SoundPlayer.PlayControllableSfxSoundAudioBundle(spinSFX, true, WeaponFadeIn, WeaponFadeOut);
            AddSound(sfxID);

            var spins = new List<SpinObject>();
            foreach (var data in spinTargetData)
            {
                spins.Add(CreateSpin(data.angle, startRadius, data.targetRadius));
            }
            
            if (radiusUpBySpeed == false)
            {
                // Moves all spins together from startRadius to each one's own target radius.
                // OnUpdate meanwhile keeps rotating them until they arrive.
                DOVirtual.Float(0, 1, RadiusUpDuration, (t) =>
                {
                    foreach (var spin in spins)
                    {
                        var newRad = Mathf.Lerp(startRadius, spin.targetRadius, t);
                        spin.radius = newRad;
                    }
                });
            }
            
            // Complete fires after delayComplete regardless of the CyclonicDuration wait below,
            // and the call is killed if the skill stops.
            KillOnStop(DOVirtual.DelayedCall(delayComplete, Complete, false));
            
            yield return new WaitForSeconds(CyclonicDuration);
            
            StopSound(sfxID);
            
            foreach (var spin in spins)
            {
                // A finish effect is left at each projectile's current position, passed through
                // ToPinnedY, before it is cleaned.
                SSOSpawner.SpawnImpactEntity(projectileFinishPrefab, spin.trans.position.ToPinnedY(), Quaternion.identity);
                spin.ssObject.Clean();
            }

            foreach (var spin in spins)
            {
                // Dropping these spins from allSpins stops OnUpdate from moving the cleaned
                // objects.
                allSpins.Remove(spin);
            }

            spins.Clear();
        }
        
        /// <summary>
        /// Spawns a projectile with a random yaw and tags it Projectile, so an interrupt's cleanup
        /// catches it. It writes the weapon damage into its entity component and registers it in
        /// allSpins, with its origin set to the caster's position at creation.
        /// </summary>
        SpinObject CreateSpin(float initAngle, float initRadius, float targetRadius)
        {
            var pos = CalculateSpinPosition(initAngle, initRadius, _transformProvider.Position);
            var randRot = Quaternion.AngleAxis(_uRandom.NextFloat(0, 360), Vector3.up);
            var ssObject = SSObjectBuilder.SetTag(SSOSpawner.SpawnGameObjectHybrid(projectileFX, pos, randRot, true), SSObjectTag.Projectile);
            
            ssObject.entityObject.SafeSetComponentData<EnemyProjectileComponent>(SetDamage);
            
            var sData = spiralMove;
            var pss = ssObject.gameObject.value.GetComponentsInChildren<ParticleSystem>();
            sData.b *= _uRandom.NextFloat(-sData.b, sData.b);
            
            var result = new SpinObject()
            {
                ssObject = ssObject,
                trans = ssObject.gameObject.value.transform,
                angle = initAngle,
                radius = initRadius,
                targetRadius = targetRadius,
                origin = _transformProvider.Position,
                pss = pss,
            };
            
            pss.SetAlphaColorOverLifetime(1);
            allSpins.Add(result);
            return result;

            void SetDamage(ref EnemyProjectileComponent epc)
            {
                epc.damage = WeaponDamage;
            }
        }

        /// <summary>
        /// Angle 0 points along +Z and π/2 along +X. For example, π/2 at radius 3 gives (3,
        /// spinOffsetY, 0) from the center. The center follows the caster when spinFollowCaster is
        /// set, and the level layout clamps the result.
        /// </summary>
        Vector3 CalculateSpinPosition(float angle, float radius, Vector3 origin)
        {
            var x = Mathf.Sin(angle) * radius;
            var z = Mathf.Cos(angle) * radius;

            var center = spinFollowCaster ? _transformProvider.Position : origin;
            
            return _levelLayoutProvider.ClampPosition(center + new Vector3(x, spinOffsetY, z));
        }

        void AddSound(int id)
        {
            // -1 stands for a sound that did not start, so it is not tracked.
            if (id == -1) return;
            spinSFX_ID.Add(id);
        }

        void StopSound(int id)
        {
            if (id == -1) return;
            SoundPlayer.StopSound(id);
            spinSFX_ID.Remove(id);
        }

        void StopAllSound()
        {
            foreach (var id in spinSFX_ID)
            {
                if (id != -1)
                {
                    SoundPlayer.StopSound(id);
                }
            }

            spinSFX_ID.Clear();
        }

        void OnDrawGizmos()
        {
            if (isDebugSpiralMove == false)
                return;

            // Uses ten samples per unit of debugSpiralLimit, rounded up. For example, 2.5 gives 25
            // points.
            var numOfDivide = Mathf.CeilToInt(10 * debugSpiralLimit);
            var points = spiralMove.Samples(numOfDivide, 0, debugSpiralLimit);

            Gizmos.color = Color.green;
            for (int i = 0; i < points.Length - 1; i++)
            {
                Gizmos.DrawLine(points[i], points[i+1]);
            }
        }

        /// <summary>
        /// A class rather than a struct, so changes made through foreach in OnUpdate and in the
        /// radius tween stick to the shared instances.
        /// </summary>
        class SpinObject
        {
            public SSGameObjectHybrid ssObject;
            public Transform trans;
            public float angle;
            public float radius;
            public float targetRadius;
            public Vector3 origin;
            public float spiralTimer;
            public ParticleSystem[] pss;
        }

        [Serializable]
        public struct SpiralData
        {
            public float a;
            public float b;
            public float speed;
            public Vector2 scale;

            /// <summary>
            /// Traces an Archimedean spiral with radius a + b·t, where t is first scaled by speed
            /// and each axis has its own scale. For example, a 0, b 1, speed 1 and unit scale at t
            /// = π give x = -π.
            /// </summary>
            public float xValue(float t)
            {
                t *= speed;
                return scale.x * (a + b * t) * Mathf.Cos(t);
            }
            
            public float yValue(float t)
            {
                t *= speed;
                return scale.y * (a + b * t) * Mathf.Sin(t);
            }

            /// <summary>
            /// The spiral's second axis is placed on world Z, so the offset stays in the horizontal
            /// plane.
            /// </summary>
            public Vector3 xzValue(float t)
            {
                return new Vector3(xValue(t), 0f, yValue(t));
            }

            public Vector3[] Samples(int rate, float from, float to)
            {
                var result = new Vector3[rate];
                for (int i = 0; i < rate; i++)
                {
                    // Spreads rate samples evenly from `from` to `to`, with both ends included.
                    var t = i / (rate - 1f);
                    result[i] = xzValue(Mathf.Lerp(from, to, t));
                }

                return result;
            }
        }

        struct SpinTargetData
        {
            public float targetRadius;
            public float angle;
        }
    }
}
