/*
 * Launches a ground shock wave in stages: an optional indicator, an optional delay, a sound, an
 * optional growing floor decal, and an enemy projectile entity that travels in a straight line and
 * damages in a circle. It can also leave a trail of ground cracks spawned along the path over the
 * travel time. Distance, speed and radius come from the owner's current tier and are read once per
 * launch so every part agrees. A separate coroutine on the owner spawns the cracks; each one is
 * scaled, positioned, checked against the level bounds and tinted with a theme colour chosen using
 * the services resolved in OnInit.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using NORDEVEX.DungeonGenerator;
using DG.Tweening;
using Unity.Mathematics;
using Unity.Transforms;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using VContainer;
using Random = UnityEngine.Random;

namespace NORDEVEX
{
    public static class FakeMapSystem
    {
        /// <summary>
        /// Always returns Dungeon, whatever the state.
        /// </summary>
        public static EnvironmentThemeID GetEnvironment()
        {
            return EnvironmentThemeID.Dungeon;
        }
    }

    [Serializable]
    public class ThemeColor
    {
        /// <summary>
        /// Pairs an environment theme with an HDR colour used to tint ground cracks.
        /// </summary>
        public EnvironmentThemeID themeID;
        [ColorUsage(true, true)]
        public Color color;
    }

    [Serializable]
    public struct GroundCrackSettings
    {
        public bool isRandomInitPhase;
        public float spawnPerDistance;
        public float spawnPerDistanceJitter;
        public bool scaleOverShockWaveLifetime;
        public AnimationCurve scale;
        public float pinY;
        public float offsetForward;
        public float lifeTimeOnGround;
        public float lifeTime;
        public int frameCount;
        public List<ThemeColor> themeColors;
        public List<GameObject> prefabs;
        /// <summary>
        /// Returns the colour of the first entry whose theme matches, or black when none matches.
        /// The theme is Library only when both services exist, V2 generation is in use and the map
        /// is a library wood map; otherwise it is Dungeon.
        /// </summary>
        public Color GetThemeColor(
            ILevelSpawner levelSpawner,
            IMapGeneratorV2 mapGeneratorV2)
        {
            EnvironmentThemeID themeId = EnvironmentThemeID.Dungeon;
            if (levelSpawner != null && mapGeneratorV2 != null)
            {
                //Checking if match V2 & wood map
                if (levelSpawner.UseMapGeneratorV2 
                    && mapGeneratorV2.IsLibraryWoodMap) 
                    themeId = EnvironmentThemeID.Library;
            }
            
            ThemeColor color = 
                themeColors.Find(x => x.themeID == themeId);
            
            return color != null ? 
                color.color : Color.black;
        }
    }
    
    
    [Serializable]
    public class FBSS_ShockWave : WeaponSubSkill
    {
        #region SERIALIZE FIELD
        public GameObject projectilePrefab;
        public float delayLaunch;
        public List<DValue<float>> damage;
        public List<DValue<float>> distance;
        public List<DValue<float>> speed;
        public List<DValue<float>> radius;
        /// <summary>
        /// Extra time the projectile and decal stay alive after the travel time ends.
        /// </summary>
        public float aliveAfterDoneDuration;

        [Header("INDICATOR")] 
        public bool showIndicator;
        public GameObject indicatorPrefab;
        public float indicatorDuration;
        public float indicatorExtendLength;
        
        [Header("DECAL")]
        public bool showDecal;
        public DecalProjector decalPrefab;
        public float decalDarkenDuration;
        public float decalDuration;
        public float decalFadeOutDuration;
        
        [Header("GROUND CRACK")] 
        public bool isSpawnGroundCrack;
        public GroundCrackSettings groundCrackSettings;
        public AudioBundle shockWaveSFX;
        #endregion

        private ILevelLayoutProvider _layoutProvider;
        private ILevelSpawner _levelSpawner;
        private IMapGeneratorV2 _mapGeneratorV2;

        #region DUMMY FIELD
        public float Damage => _owner.GetCurrentTieredValue(damage, 0.0f);
        public float Distance => _owner.GetCurrentTieredValue(distance, 0.0f);
        public float Speed => _owner.GetCurrentTieredValue(speed, 0.0f);
        public float Radius => _owner.GetCurrentTieredValue(radius, 0.0f);
        
        protected override void OnInit()
        {
            _layoutProvider =
                CoreLifetimeScope.SharedContainer.Resolve<ILevelLayoutProvider>();
            _levelSpawner =
                CoreLifetimeScope.SharedContainer.Resolve<ILevelSpawner>();
            _mapGeneratorV2 =
                CoreLifetimeScope.SharedContainer.Resolve<IMapGeneratorV2>();
        }
        #endregion
        /// <summary>
        /// Writes the serialized delayLaunch field itself, so the new delay applies to every later
        /// Launch on this instance.
        /// </summary>
        public void SetDelay(float delay)
        {
            delayLaunch = delay;
        }

        public IEnumerator Launch(Vector3 position, Quaternion rotation)
        {
            return Launch(position, rotation, Damage * _owner.TotalDamageMod);
        }

        public IEnumerator Launch(Vector3 position, Quaternion rotation, float dmg)
        {
            //Indicator
            float cacheDistance = Distance;
            float cacheSpeed = Speed;
            float cacheRadius = Radius;
            var direction = rotation * Vector3.forward;
            // Travel time is distance over speed; for example, distance 10 and speed 5 give 2
            // seconds. It sets the decal growth, the projectile fly time and the crack spacing.
            var travelTime = cacheDistance / cacheSpeed;
            Vector3 startPos = position;
            Vector3 endPos = position + direction * cacheDistance;
            
            if (showIndicator)
            {
                Spawner.SpawnIndicatorEntity(indicatorPrefab,
                    position, rotation, indicatorDuration,
                    cacheRadius, cacheDistance + indicatorExtendLength);
            }
            
            if (delayLaunch > 0)
            {
                yield return new WaitForSeconds(delayLaunch);
            }

            if (shockWaveSFX != null)
            {
                _owner.SoundPlayer.PlayThrottledSFXSound(shockWaveSFX);
            }

            if (showDecal)
            {
                // The decal starts at length 0 and is scheduled for cleanup after the travel time
                // plus aliveAfterDoneDuration.
                var decal = Spawner.SpawnDecal(decalPrefab, position, rotation)
                    .SetDelayClean(travelTime + aliveAfterDoneDuration).SetLength(0);

                // The sequence grows the decal to full distance in step with the projectile, with
                // both linear over travelTime. It then darkens the decal, holds it for
                // decalDuration if positive, and fades it out.
                var seq = _owner.CreateSafeSequence();
                seq.Append(
                    DOVirtual.Float(0, cacheDistance, travelTime,
                        length =>
                        {
                            decal.SetLength(length);
                        }).SetEase(Ease.Linear));
                seq.Append(
                    DOVirtual.Float(0, 1.0f, decalDarkenDuration,
                        value =>
                        {
                            decal.SetDarken(value);
                        }));
                if (decalDuration > 0)
                    seq.AppendInterval(decalDuration);
                seq.Append(
                    DOVirtual.Float(0, 1.0f, decalFadeOutDuration,
                        value =>
                        {
                            decal.SetTransparent(value);
                        }));
            }
            
            // The projectile is a single-hit circle of the cached radius that moves from startPos
            // to endPos over travelTime. It has flags set for clamping inside bounds, discarding
            // on hitting the bound, and stopping at the target.
            Spawner.SpawnEntity(projectilePrefab, position, rotation)
                .SetDelayClean(travelTime + aliveAfterDoneDuration)
                .SafeSetComponentData<EnemyProjectileComponent>((ref EnemyProjectileComponent epc) =>
                {
                    epc.damage = dmg;
                    epc.speed = cacheSpeed;
                    epc.oneShot = true;
                    epc.startPosition = startPos;
                    epc.targetPosition = endPos;
                    epc.totalFlyTime = travelTime;
                    epc.direction = direction;
                    epc.damageShape = DamageShape.Circle;
                    epc.radius = cacheRadius;
                    epc.clampProjectileInBound = true;
                    epc.discardOnHitBound = true;
                    epc.isStopOnTargetPosition = true;
                });

            // Without ground cracks, the coroutine ends here, right after the projectile is
            // spawned.
            if (!isSpawnGroundCrack) yield break;
            
            // spawn ground crack
            {
                // initPhase is a random offset in [0, spawnPerDistance). It becomes a normalized
                // start only when isRandomInitPhase is set, while the count below always subtracts
                // it.
                float initPhase = _uRandom.NextFloat(0, groundCrackSettings.spawnPerDistance);
                float initPhaseNormalized = groundCrackSettings.isRandomInitPhase
                    ? initPhase / cacheDistance
                    : 0.0f;
                float spawnPerDistanceJitter = groundCrackSettings.spawnPerDistanceJitter;
				float spawnPerDistanceJitterSampled = 
                    _uRandom.NextFloat(-spawnPerDistanceJitter, spawnPerDistanceJitter);
				// Example: distance 10, initPhase 1, spawnPerDistance 2 and sampled jitter +0.5
				// give floor(9 / 2.5) = 3 cracks; with travelTime 1 the interval is about 0.33 s.
				// A count of zero spawns nothing.
				var spawnCount = Mathf.FloorToInt((cacheDistance - initPhase) 
                    / (groundCrackSettings.spawnPerDistance + spawnPerDistanceJitterSampled));
                var spawnInterval = travelTime / spawnCount;

                void SpawnAction(int index)
                {
                    // Maps index 0..spawnCount-1 onto initPhaseNormalized..1. With 3 cracks and
                    // initPhaseNormalized 0.1, the cracks sit at t = 0.1, 0.55 and 1, and t also
                    // feeds the scale curve.
                    var t = math.remap(0, spawnCount - 1, initPhaseNormalized, 1f, index);
                    var pos = Vector3.Lerp(
                        startPos, endPos, t);
                    SpawnGroundCrack(groundCrackSettings, pos, rotation ,t);
                }
			
                // The cracks run on the owner's coroutine, so they keep appearing after this
                // Launch coroutine has finished.
                _owner.StartCoroutine(CallInterval(spawnCount, spawnInterval, SpawnAction));  
            }
        }
        
        /// <summary>
        /// Invokes the action first and then waits, so the first crack appears at once and the last
        /// one is followed by one more wait. A single WaitForSeconds is reused for every step.
        /// </summary>
        private static IEnumerator CallInterval(int count, float interval, Action<int> action)
        {
            var wait = new WaitForSeconds(interval);
            for (int i = 0; i < count; ++i)
            {
                action.Invoke(i);
                yield return wait;
            }
        }

        private void SpawnGroundCrack(GroundCrackSettings settings, Vector3 pos, Quaternion rot, float t)
        {
            var scaleValue = settings.scaleOverShockWaveLifetime 
                ? settings.scale.Evaluate(t) 
                : 1.0f;
            // Height is pinY scaled by the same value as the crack itself.
            pos.y = settings.pinY * scaleValue;
            if (settings.offsetForward != 0)
            {
                // Transforms the local point (0, 0, offsetForward) by the rotation and position,
                // which moves the crack along the wave's facing by that offset.
                pos = math.transform(
                    new float4x4(rot, pos),
                    new float3(0, 0, settings.offsetForward));
            }
            var bound = _layoutProvider.GetLevelLayoutRect();
            // The check rect depends on scale. With a rect at (0,0) sized (20,10) and scale 1, min
            // becomes (0.5,0.5) and max becomes (19.5,9.5). Cracks outside it are not spawned.
            var checkBound = new LevelLayoutBound
            {
                //extend bound
                min = bound.xy + scaleValue - 0.5f,
                max = bound.xy + bound.zw - scaleValue + 0.5f,
            };
            if (!checkBound.Contains(pos)) return;
            
            var col = settings.GetThemeColor(_levelSpawner, _mapGeneratorV2);
            var colorValue = new float4(col.r, col.g, col.b, col.a);
            // Example: frameCount 30 and lifeTimeOnGround 0.25 give (30/60)/0.25 = 2. A zero
            // lifeTimeOnGround falls back to 1.
            var trackSpeedY = settings.lifeTimeOnGround != 0
                ? (settings.frameCount / 60f) /  settings.lifeTimeOnGround
                : 1.0f;
            var prefab = settings.prefabs.Pick();
            // Scale, colour, frame track speed and lifetime all come from the values computed
            // above. The lifetime component uses the same lifeTime as the cleanup delay.
            Spawner.SpawnEntity(prefab, pos, rot)
                .SetDelayClean(settings.lifeTime)
                .SafeSetComponentData<NonUniformScale>((ref NonUniformScale scale) =>
                {
                    scale.Value = scaleValue;
                })
                .SafeSetComponentData<AlbedoColorComponent>((ref AlbedoColorComponent ac) =>
                {
                    ac.Value = colorValue;
                })
                .SafeSetComponentData<FrameControlComponent>((ref FrameControlComponent fc) =>
                {
                    fc.trackSpeeds.y = trackSpeedY;
                })
                .SafeSetComponentData<LifeTimeComponent>((ref LifeTimeComponent lt) =>
                {
                    lt.lifetime = settings.lifeTime;
                    lt.totalLifetime = settings.lifeTime;
                    lt.forceClean = true;
                    lt.scale = scaleValue;
                    lt.color = colorValue;
                    lt.changeColor = true;
                });
        }
    }
}
