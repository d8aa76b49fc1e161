/*
 * Animates a throwing star flung along a sampled curve and then brought back to its mounting slot.
 * On each begin action it snaps to the slot item's pose. CreateAppearTween then flies it along
 * throwCurve, in a frame placed at that start pose and facing the target, with the curve randomly
 * mirrored and stretched by CreateScale while the rotation settles toward identity.
 * CreateDisappearTween follows the slot item's pose again while playing the come-back feedbacks.
 */
using System;
using DG.Tweening;
using MoreMountains.Feedbacks;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Serialization;
using VContainer;

namespace NORDEVEX
{
    public class ThrowingStarController : RangedWeaponControllerBase
    {
        [SerializeField] private Transform innerTransform;
        
        /// <summary>
        /// Fraction of tween progress over which the rotation slerps to identity. After it, the
        /// rotation is no longer written.
        /// </summary>
        [SerializeField] private float blenderRemapMax = 0.5f;

        [SerializeField] private Vector3 sourceRotationEuler = new Vector3(90, 0, 0);
        [SerializeField] private float throwDuration   = 0.20f;
        [SerializeField] private Ease  throwEase       = Ease.OutQuad;
        [SerializeField] private float comeBackDuration = 0.15f;
        [SerializeField] private Ease  comeBackEase     = Ease.OutQuad;

        [HeaderAttribute("Throw Curve"), SerializeField] private VectorStream3  throwCurve;
        [SerializeField] private MMFeedbacks           feedbackComeback;
        [SerializeField] private MMFeedbacks           feedbackAttack;

        /// <summary>
        /// Random multipliers for the curve scale when the target lies in front of the hero. The
        /// Z-named ranges are applied to the scale's y component.
        /// </summary>
        [SerializeField] private Vector2 randomRangeForwardX = new Vector2(0.5f, 1.5f);
        [SerializeField] private Vector2 randomRangeForwardZ = new Vector2(0.5f, 1.5f);
        /// <summary>
        /// Used instead of the forward ranges when the target is at or beyond 90 degrees from the
        /// hero's forward.
        /// </summary>
        [SerializeField] private Vector2 randomRangeBackwardX = new Vector2(0.4f, 0.75f);
        [SerializeField] private Vector2 randomRangeBackwardZ = new Vector2(0.8f, 1.2f);

        private IWeaponStatProvider    _statProvider;
        private IHeroPositionProvider  _heroPositionProvider;
        
        private Tween    _tween;

        public override bool IgnorePersistentAnchor => true;

        public override Transform ProjectileMountingTransform => transform;

        public override void Setup(StandardRangedWeapon standardRangedWeapon)
        {
            base.Setup(standardRangedWeapon);
            _statProvider         = CoreLifetimeScope.SharedContainer.Resolve<IWeaponStatProvider>();
            _heroPositionProvider = CoreLifetimeScope.SharedContainer.Resolve<IHeroPositionProvider>();
            standardRangedWeapon.OnBeginAction += HandleBeginAction;
        }

        /// <summary>
        /// Places the star on the slot item with sourceRotationEuler, and CreateAppearTween then
        /// starts from this pose.
        /// </summary>
        private void HandleBeginAction()
        {
            var slot     = _statProvider.GetMountingSlot(_rangedWeapon.InstancedItem);
            var slotItemTf = slot.ItemTransform.transform;
            transform.position = slotItemTf.position;
            transform.rotation = slotItemTf.rotation * Quaternion.Euler(sourceRotationEuler);
        }

        public override bool HasAppearOverride    => true;
        public override bool HasDisappearOverride => true;

        private Vector3 CreateScale(Vector3 sourcePosition, Vector3 targetPosition)
        {
            var heroForward = (Vector3) _heroPositionProvider.GetTargetForward();
            var left  = Quaternion.Euler(0, 90, 0) * heroForward;
            var dirTarget  = targetPosition - sourcePosition;
            var nDir       = dirTarget.normalized;
            // Angle in radians between the hero's forward and the target direction. A zero-length
            // offset normalizes to zero, which gives π/2 and so takes the backward branch.
            var alphaFront = Mathf.Acos(Vector3.Dot(heroForward, nDir));
            var alphaSide  = Mathf.Acos(Vector3.Dot(left, nDir));
            if (alphaFront < Mathf.PI * 0.5f)
            {
                // When RGUtility.Chancef(0.5f) is true, the curve is mirrored on X. For example,
                // mirrored and forward with random values 1.2 and 0.9 gives (-1.2, 0.9, 1); z
                // always stays 1.
                var scaleVector = RGUtility.Chancef(0.5f) ? new Vector3(-1, 1, 1) : new Vector3(1, 1, 1);
                scaleVector.x *= UnityEngine.Random.Range(randomRangeForwardX.x, randomRangeForwardX.y);
                scaleVector.y *= UnityEngine.Random.Range(randomRangeForwardZ.x, randomRangeForwardZ.y);
                return scaleVector;
            }
            else
            {
                var scaleVector = RGUtility.Chancef(0.5f) ? new Vector3(-1, 1, 1) : new Vector3(1, 1, 1);
                scaleVector.x *= UnityEngine.Random.Range(randomRangeBackwardX.x, randomRangeBackwardX.y);
                scaleVector.y *= UnityEngine.Random.Range(randomRangeBackwardZ.x, randomRangeBackwardZ.y);
                return scaleVector;
            }
        }

        public override Tween CreateDisappearTween(float duration, Ease easeFunc)
        {
            var    slot       = _statProvider.GetMountingSlot(_rangedWeapon.InstancedItem);
            var    slotItemTf = slot.ItemTransform.transform;
            // Uses comeBackDuration and comeBackEase rather than the passed arguments. OnStart
            // reactivates the star that the appear tween deactivated.
            Tween _throwTween = DOTween.To(() => 0, _ =>
                {
                    if (slotItemTf)
                    {
                        transform.position = slotItemTf.position;
                        transform.rotation = slotItemTf.rotation * Quaternion.Euler(sourceRotationEuler);
                    }
                },
                1.0f, comeBackDuration).SetEase(comeBackEase).OnStart(() =>
                {
                    gameObject.SetActive(true);
                    if (feedbackComeback != null)
                    {
                        feedbackComeback.PlayFeedbacks();
                    }
                });
            return _throwTween;
        }

        public override Tween CreateAppearTween(float duration, Ease easeFunc, Vector3 targetPosition)
        {
            // The frame is built at the current position, which HandleBeginAction set to the slot
            // item.
            var rotMatrix      = Quaternion.LookRotation((targetPosition - transform.position).ToPinnedY().normalized, Vector3.up);
            var sourcePosition = transform.position;
            var sourceRotation = transform.rotation;
            var scaleVector    = CreateScale(sourcePosition, targetPosition);
            var xTrans         = Matrix4x4.TRS(sourcePosition, rotMatrix, Vector3.one);
            var     throwTween = DOTween.To(() => 0, x =>
                {
                    // Samples the curve at the eased progress and scales it per component before
                    // mapping it into the source frame.
                    float3 pos  = throwCurve.Sample(x) * (float3)scaleVector;
                    var    pos0 = xTrans.MultiplyPoint3x4(pos);
                    transform.position = pos0;
                    if (x <= blenderRemapMax)
                    {
                        // InverseLerp maps 0..blenderRemapMax to 0..1. With 0.5, x = 0.25 gives
                        // the rotation halfway between the source rotation and identity.
                        float   cur = Mathf.InverseLerp(0, blenderRemapMax, x);
                        var rot = Quaternion.Slerp(sourceRotation, Quaternion.identity , cur);
                        transform.rotation = rot;
                    }
                },
                1.0f, throwDuration).SetEase(throwEase).OnComplete(() =>
                {
                    // The star is hidden at the end of the flight and stays hidden until the
                    // come-back tween's OnStart activates it.
                    gameObject.SetActive(false);
                }).OnStart(() =>
                {
                    if (feedbackAttack)
                    {
                        feedbackAttack.PlayFeedbacks();
                    }
                });
            _tween = throwTween;
            return throwTween;
        }
    }

}
