/*
 * Shows a warning indicator and plays a warning sound at a point, waits a tiered delay, then
 * spawns a scaled explosion effect, a one-shot damage area and an explosion sound there. Damage,
 * delay and radius come from the owner's current tier, with 0 as the fallback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

namespace NORDEVEX
{
    
    [Serializable]
    public class FBSS_Explosion : WeaponSubSkill
    {
        public List<DValue<float>> damage;
        public List<DValue<float>> delay;
        public List<DValue<float>> radius;
        public GameObject indicatorPrefab;
        public GameObject explosionPrefab;
        public AudioBundle explosionSFX;
        public AudioBundle warningSFX;
        
        public float Damage => _owner.GetCurrentTieredValue(damage, 0.0f);
        public float Delay => _owner.GetCurrentTieredValue(delay, 0.0f);
        public float Radius => _owner.GetCurrentTieredValue(radius, 0.0f);
        
        public IEnumerator Explode(Vector3 position, Quaternion rotation)
        {
            // Without an explicit damage, the tiered Damage is multiplied by the owner's
            // TotalDamageMod.
            return Explode(position, rotation, Damage * _owner.TotalDamageMod);
        }

        public IEnumerator Explode(Vector3 position, Quaternion rotation, float dmg)
        {
            Spawner.SpawnIndicatorEntity(indicatorPrefab,
                position, rotation, Delay, Radius);

            if (warningSFX != null)
            {
                _owner.SoundPlayer.PlayThrottledSFXSound(warningSFX);
            }
            yield return new WaitForSeconds(Delay);

            // Radius and Delay are properties that are read again on each use, so the values here
            // reflect the tier at impact time, not at launch.
            Spawner.SpawnImpactEntity(explosionPrefab,
                    position,
                    rotation)
                .SetScale(Radius);
            Spawner.SpawnDamageHeroAreaEntity(new DamageHeroAreaData
            {
                location = position,
                damage = dmg,
                duration = 0.25f,
                isOneShot = true,
                radius = Radius
            });

            if (explosionSFX != null)
            {
                _owner.SoundPlayer.PlayThrottledSFXSound(explosionSFX);
            }
        }
    }
}
