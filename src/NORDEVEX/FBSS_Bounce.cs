/*
 * Throws a projectile in an arc from a position to a point a set distance ahead and clamped to the
 * level layout. It shows an indicator at the landing point for the flight time, then spawns an
 * impact and a one-shot damage area there. Bounce drives the timing as a coroutine and hands the
 * arc to MoveProjectileInParabola, which builds a quadratic in normalized time. OnInit must run
 * (through Setup) before Bounce, because it supplies the layout provider.
 */
using System;
using System.Collections;
using DG.Tweening;
using UnityEngine;
using VContainer;

namespace NORDEVEX
{
    
    [Serializable]
    public class FBSS_Bounce : WeaponSubSkill
    {
        #region SERIALIZE FIELD
        public GameObject indicatorPrefab;
        public GameObject projectilePrefab;
        public GameObject impactPrefab;
        public float duration;
        public float distance;
        public float height;
        public float radius;
        #endregion

        private ILevelLayoutProvider _levelLayoutProvider;
        
        protected override void OnInit()
        {
            _levelLayoutProvider =
                CoreLifetimeScope.SharedContainer.Resolve<ILevelLayoutProvider>();
        }
        
        public IEnumerator Bounce(Vector3 position, Quaternion rotation, float damage = 1.0f)
        {
            var targetVector = rotation * Vector3.forward;
            // The landing point goes through ToPinnedY and then the layout clamp. The clamped
            // point is used for the indicator, the arc end, the impact and the damage, so all of
            // them agree.
            Vector3 targetPoint = (position + distance * targetVector).ToPinnedY();
            var clampedTargetPoint = _levelLayoutProvider.ClampPosition(targetPoint);
            
            Spawner.SpawnIndicatorEntity(indicatorPrefab, 
                clampedTargetPoint, rotation, duration, radius);
            var obj = Spawner.SpawnProjectileGameObject(
                projectilePrefab, position, rotation)
                .SetDelayClean(duration).value.transform;
            MoveProjectileInParabola(obj,
                position, clampedTargetPoint, height, duration);
            // Waiting the same duration as the tween makes the impact and damage land when the
            // projectile reaches the end of its arc.
            yield return new WaitForSeconds(duration);
            Spawner.SpawnImpactEntity(impactPrefab,
                    clampedTargetPoint, rotation)
                .SetScale(radius);
            Spawner.SpawnDamageHeroAreaEntity(new DamageHeroAreaData
            {
                location = clampedTargetPoint,
                damage = damage,
                duration = 0.25f,
                isOneShot = true,
                radius = radius
            });
        }
        
        public static Tweener MoveProjectileInParabola(
            Transform obj, Vector3 start, Vector3 end, float peak, float duration)
        {
            float startY = start.y;
            float endY = end.y;
            float a = peak - startY;
            float b = endY - startY;
            // Example: startY 0, endY 0, peak 2 gives a=2, b=0, p=-8, q=8, so y(0.5) = 2;
            // the vertex sits at t = -q/(2p).
            float p = b - 2.0f * a - 2.0f * Mathf.Sqrt(a * (a - b));
            float q = b - p;
            var lookRot = Quaternion.LookRotation(end - start);
            Vector3 v = Vector3.zero;
            // Rotation is set once from the straight start-to-end line and is not updated along
            // the arc.
            obj.rotation = lookRot;

            
            return DOVirtual.Float(0.0f, 1.0f, duration, t =>
            {
                v.x = (1 - t) * start.x + t * end.x;
                v.y = p * t * t + q * t + startY;
                v.z = (1 - t) * start.z + t * end.z;
                obj.position = v;
            }).SetEase(Ease.Linear);   
        }
    }
}
