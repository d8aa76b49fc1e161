/*
 * Drives a thrown hammer's visuals. A spline follower carries the hammer along the throw path, and
 * an ItemTransformBlend eases it between its own transform and its mounting slot. The appear tween
 * runs the spline from 0 to 1 while fading the slot blend out. The disappear tween snaps the
 * hammer back to the slot and blends toward it.
 */
using Dreamteck.Splines;
using DG.Tweening;
using UnityEngine;
using Unity.Collections;
using Unity.Mathematics;
using VContainer;

namespace NORDEVEX
{
    public class ThrowHammerController : RangedWeaponControllerBase
    {
        [SerializeField] private SplineFollower splineFollower;
        [SerializeField] private Transform projectileMountingTransform;
        [SerializeField] private float blenderRemapMax = 0.5f;
        [SerializeField] private Vector3 sourceRotationEuler = new Vector3(0f, 0f, 0f);
        [SerializeField] private float comeBackDuration = 0.15f;
        [SerializeField] private Ease comeBackEase = Ease.OutQuad;
        private IWeaponStatProvider _statProvider;
        public override Transform ProjectileMountingTransform => projectileMountingTransform;
        public override bool HasAppearOverride => true;
        public override bool HasDisappearOverride => true;

        public override void Setup(StandardRangedWeapon standardRangedWeapon)
        {
            base.Setup(standardRangedWeapon);
            _statProvider = CoreLifetimeScope.SharedContainer.Resolve<IWeaponStatProvider>();
        }
        
        /// <summary>
        /// Rebuilds the spline and rewinds the follower to 0 so the next throw starts at the
        /// beginning; ResetState does the same.
        /// </summary>
        private void Start()
        {
            splineFollower.spline.RebuildImmediate();
            splineFollower.SetPercent(0);
            splineFollower.gameObject.SetActive(true);
        }
        
        public override void ResetState()
        {
            splineFollower.spline.RebuildImmediate();
            splineFollower.SetPercent(0);
            splineFollower.gameObject.SetActive(true);
        }
        
        /// <summary>
        /// The slot blend falls from 1 to 0 over the first blenderRemapMax of progress: with 0.5, x
        /// = 0.25 gives weight 0.5. Past that point the weight is no longer updated. The follower
        /// is hidden when the tween completes.
        /// </summary>
        public override Tween CreateAppearTween(float duration, Ease easeFunc, Vector3 targetPosition)
        {
            var idTransform = _statProvider.GetMountingSlot(_rangedWeapon.InstancedItem);
            ItemTransformBlend blender = new ItemTransformBlend(transform, idTransform);
    
            blender.UpdateTarget = true;
            blender.Rebuild();
            blender.ApplyWeight(1f);
            return DOTween.To(() => 0f, (x) =>
            {
                splineFollower.SetPercent(x);
                if (x <= blenderRemapMax)
                {
                    var remapWX = x * 1f / blenderRemapMax;
                    blender.ApplyWeight(1f - remapWX);
                }
            }, 1, duration).SetEase(easeFunc).OnComplete(() =>
            {
                splineFollower.gameObject.SetActive(false);
            });
        }

        /// <summary>
        /// Uses comeBackDuration and comeBackEase rather than the duration and ease passed in. On
        /// start it resets the spline and places the hammer at the slot pose rotated by
        /// sourceRotationEuler. It then raises the blend weight from 0 to 1 for as long as the slot
        /// transform still exists.
        /// </summary>
        public override Tween CreateDisappearTween(float duration, Ease easeFunc)
        {
            var idTransform = _statProvider.GetMountingSlot(_rangedWeapon.InstancedItem);
            Transform slotItemTf = idTransform.ItemTransform.transform;
            ItemTransformBlend blender = new ItemTransformBlend(transform, idTransform);
            blender.UpdateTarget = true;
            blender.Rebuild();
            return DOTween.To(() => 0f, (x) =>
            {
                if (slotItemTf)
                {
                    blender.ApplyWeight(x);
                }
            }, 1, comeBackDuration).SetEase(comeBackEase).OnStart(() =>
            {
                ResetState();
                transform.position = slotItemTf.position;
                transform.rotation = slotItemTf.rotation * Quaternion.Euler(sourceRotationEuler);
            });
        }
    }
}
