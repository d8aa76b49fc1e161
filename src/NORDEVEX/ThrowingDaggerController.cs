/*
 * Animates a thrown dagger along a sampled 3D curve, placed so that one chosen point of the curve
 * sits on a persistent anchor taken from the weapon's anchor provider. Setup resolves the stat and
 * hero-position providers, records the mesh transform's rest pose and caches curve samples. Begin
 * and end action events acquire and release the anchor. CreateAppearTween builds a tween only
 * while an anchor is held: it first blends the dagger out of its mounting slot, then drives it
 * along the curve, and can re-aim from the hero's current position on each tick.
 * CreateDisappearTween snaps it back to the slot item's pose while playing feedbacks.
 */
using DG.Tweening;
using MoreMountains.Feedbacks;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Serialization;
using VContainer;

namespace NORDEVEX
{
    public class ThrowingDaggerController : RangedWeaponControllerBase
    {
        /// <summary>
        /// Curve parameter whose sampled point is placed on the anchor. Setup caches it as
        /// anchorPosMatrix, so changing it after Setup has no effect.
        /// </summary>
        [SerializeField, Range(0, 1)] private float persistentAnchorProcess = 0.8f;
        /// <summary>
        /// Tween progress up to which the mounting-slot blend runs; once past it, the mesh's local
        /// pose is restored a single time.
        /// </summary>
        [SerializeField, Range(0, 1)] private float blenderDurationProcess = 0.4f;
        /// <summary>
        /// Tween progress at which the curve flight starts. OnValidate keeps it between 0 and
        /// blenderDurationProcess, so the blend and flight phases meet or overlap with no gap
        /// between them.
        /// </summary>
        [SerializeField, Range(0, 1)] private float throwDurationProcess = 0.2f;

        /// <summary>
        /// Extra rotation applied after the facing rotation and before the curve-driven Z roll,
        /// both in the initial placement and on every flight tick.
        /// </summary>
        [SerializeField] private Vector3 offsetEulerMatrix = new Vector3(0, 90, 0);
        [SerializeField] private Vector3 offsetMountingRotation = Vector3.zero;

        /// <summary>
        /// Appear-tween length in seconds. CreateAppearTween uses this and throwEase instead of its
        /// own duration and easeFunc arguments.
        /// </summary>
        [SerializeField] private float throwDuration = 1.00f;
        [SerializeField] private Ease throwEase = Ease.Linear;
        [SerializeField] private float disappearDuration   = 0.30f;
        [SerializeField] private Ease  disappearEase       = Ease.OutQuad;
        [SerializeField] private VectorStream3 throwCurve;
        [SerializeField] private MMFeedbacks disappearFeedbacks;

        [SerializeField] private AnimationCurve blenderCurve;
        [SerializeField] private AnimationCurve anticipateCurve;
        [SerializeField] private AnimationCurve rotCurveZ;
        [SerializeField] private AnimationCurve rotCurveProcess;

        [SerializeField] private Transform projectileMountingTransform;
        [SerializeField] private bool      followHero;
        [SerializeField] private bool      followInBlendingPhase;
        [SerializeField] private bool      followInThrowingPhase;

        public override bool HasAppearOverride    => true;
        public override bool HasDisappearOverride => true;
        public override bool IgnorePersistentAnchor => true;

        public override Transform ProjectileMountingTransform => projectileMountingTransform;

        // Privates
        private AnchorHandle? anchorHandle;

        private Transform anchorTransform  = null;
        private Transform mainTransform    = null;
        private Vector3   localMainTransformPosition;
        private Quaternion localMainTransformRotation;
        private Vector3   localMainTransformScale;
        /// <summary>
        /// Hero position minus anchor position at appear time. UpdatMatrix subtracts it from the
        /// hero's later position so the anchor keeps that offset while following the hero.
        /// </summary>
        private float3    anchorTranslation;
        /// <summary>
        /// Curve start point and Z roll at parameter 0, cached in Setup to place the dagger before
        /// the flight begins.
        /// </summary>
        private float3    curvePos0;
        private float     zRotCurve0;
        private float3    anchorPosMatrix;
        
        // Dependencies
        private IWeaponStatProvider    _statProvider;
        private IHeroPositionProvider  _heroPositionProvider;

        private void OnValidate()
        {
            throwDurationProcess = math.clamp(throwDurationProcess, 0, blenderDurationProcess);
        }
        
        public override void Setup(StandardRangedWeapon standardRangedWeapon)
        {
            base.Setup(standardRangedWeapon);
            _statProvider         = CoreLifetimeScope.SharedContainer.Resolve<IWeaponStatProvider>();
            _heroPositionProvider = CoreLifetimeScope.SharedContainer.Resolve<IHeroPositionProvider>();
            standardRangedWeapon.OnBeginAction += HandleBeginAction;
            standardRangedWeapon.OnEndAction   += HandleEndAction;
            // The true argument makes this search include inactive children, while the
            // skinned-mesh fallback below searches only active ones. The chosen transform's local
            // pose is saved so the end of the blend phase can restore it.
            var meshRenderer = GetComponentInChildren<MeshRenderer>(true);
            if (!meshRenderer)
            {
                mainTransform = GetComponentInChildren<SkinnedMeshRenderer>().transform;
                if (mainTransform)
                {
                    localMainTransformPosition = mainTransform.localPosition;
                    // Stores local rotation, later restored as localRotation.
                    localMainTransformRotation = mainTransform.localRotation;
                    localMainTransformScale    = mainTransform.localScale;
                }
                else
                    throw new System.ArgumentNullException();
            }
            else
            {
                mainTransform              = meshRenderer.transform;
                localMainTransformPosition = mainTransform.localPosition;
                localMainTransformRotation = mainTransform.localRotation;
                localMainTransformScale    = mainTransform.localScale;
            }
            // Sampled only once here, so later edits to throwCurve, rotCurveZ or
            // persistentAnchorProcess need another Setup call to take effect.
            curvePos0       = throwCurve.Sample(0f);
            zRotCurve0      = rotCurveZ.Evaluate(0.0f);
            anchorPosMatrix = throwCurve.Sample(persistentAnchorProcess);
        }

        private void HandleBeginAction()
        {
            // Acquires the anchor once per action. Repeated begin events reuse it until
            // HandleEndAction releases it and clears both fields.
            if (!anchorHandle.HasValue)
            {
                anchorHandle    = _rangedWeapon.AnchorProvider.GetPersistentAnchor(_rangedWeapon);
                anchorTransform = anchorHandle.Value.transform;
            }
        }

        private void HandleEndAction()
        {
            if (anchorHandle.HasValue)
            {
                _rangedWeapon.AnchorProvider.ReleasePersistentAnchor(anchorHandle.Value);
                anchorTransform = null;
                anchorHandle    = null;
            }
        }

        public override Tween CreateAppearTween(float duration, Ease easeFunc, Vector3 targetPosition)
        {
            Tween DaggerAppearTween = null;
            // Without a held anchor no tween is built and null is returned, so callers get null
            // outside a begin/end action pair.
            if ((bool) anchorTransform)
            {
                // Trajectory Mimic
                var anchorPosition = (float3) anchorTransform.position;
                anchorTranslation = (float3) _heroPositionProvider.GetTargetPosition() - anchorPosition;
                // normalizesafe falls back to the hero's forward when the offset to the target has
                // zero length after toPinnedY.
                float3     direction    = math.normalizesafe(((float3)targetPosition - anchorPosition).toPinnedY(), _heroPositionProvider.GetTargetForward());
                Quaternion rotMatrix    = Quaternion.LookRotation(direction, Vector3.up);
                // The translation makes the curve point at persistentAnchorProcess land exactly on
                // the anchor: MultiplyPoint3x4(anchorPosMatrix) gives anchorPosition − R·a + R·a =
                // anchorPosition.
                Matrix4x4  xTrans       = Matrix4x4.TRS(anchorPosition - (float3)(rotMatrix * (Vector3)anchorPosMatrix), rotMatrix, Vector3.one);
                Vector3    pos0         = xTrans.MultiplyPoint3x4(curvePos0);
                Quaternion rot0         = rotMatrix * Quaternion.Euler(offsetEulerMatrix) * Quaternion.Euler(0.0f, 0.0f, zRotCurve0);
                transform.position = pos0;
                transform.rotation = rot0;

                // ItemTransformBlender
                var   slot    = _statProvider.GetMountingSlot(_rangedWeapon.InstancedItem);
                // The blend starts at weight 1. The tween then applies blenderCurve evaluated on
                // an input that falls from 1 to 0.
                var   blender = new ItemTransformBlend(transform, slot);
                blender.UpdateTarget = true;
                blender.Rebuild();
                blender.ApplyWeight(1.0f);
                bool blendDone    = false;
                // Stops the disappear feedbacks played by CreateDisappearTween and resets the mesh
                // scale to the rest value recorded in Setup.
                if (disappearFeedbacks != null)
                {
                    disappearFeedbacks.StopFeedbacks();
                    mainTransform.localScale = localMainTransformScale;
                }

                // Weaving
                DaggerAppearTween = DOTween.To(() => 0, x =>
                {
                    // Set when the blend phase has already re-aimed on this tick, so the flight
                    // phase does not call UpdatMatrix a second time.
                    bool isMatrixReset = false;
                    if (x <= blenderDurationProcess)
                    {
                        if (followHero && followInBlendingPhase)
                        {
                            UpdatMatrix(targetPosition, out direction, out rotMatrix, out xTrans);
                            isMatrixReset = true;
                            pos0          = xTrans.MultiplyPoint3x4(curvePos0);
                            rot0          = rotMatrix * Quaternion.Euler(offsetEulerMatrix) * Quaternion.Euler(0.0f, 0.0f, zRotCurve0);
                            this.transform.position = pos0;
                            this.transform.rotation = rot0;
                        }

                        // Maps 0..blenderDurationProcess to 1..0. With 0.4, x = 0.1 gives 0.75.
                        float cur1  = math.remap(0, blenderDurationProcess, 1, 0, x);
                        float dura1 = math.clamp(cur1, 0, 1);
                        float w     = blenderCurve.Evaluate(dura1);
                        blender.ApplyWeight(w);
                    }
                    else if (!blendDone) //onBlendDone
                    {
                        // Runs only on the first tick past the blend window and puts the mesh back
                        // to its recorded local pose.
                        blendDone                  = true;
                        mainTransform.localPosition = localMainTransformPosition;
                        mainTransform.localRotation = localMainTransformRotation;
                        mainTransform.localScale    = localMainTransformScale;
                    }

                    // This range can overlap the blend window. There, the flight writes position
                    // and rotation after the blender weight has been applied on the same tick.
                    if (x >= throwDurationProcess)
                    {
                        if (followHero && followInThrowingPhase && !isMatrixReset)
                        {
                            UpdatMatrix(targetPosition, out direction, out rotMatrix, out xTrans);
                        }

                        // Maps throwDurationProcess..1 to 0..1. With 0.2, x = 0.6 gives 0.5, which
                        // anticipateCurve and rotCurveProcess turn into the curve parameter and
                        // the roll input.
                        float cur2   = math.remap(throwDurationProcess, 1, 0, 1, x);
                        float dura2  = math.clamp(cur2, 0, 1);
                        float u0     = anticipateCurve.Evaluate(dura2);
                        float u1     = rotCurveProcess.Evaluate(dura2);
                        float3 pos   = throwCurve.Sample(u0);
                        var    pos00 = xTrans.MultiplyPoint3x4(pos);
                        var    z     = rotCurveZ.Evaluate(u1);
                        var    rot   = rotMatrix * Quaternion.Euler(offsetEulerMatrix) * Quaternion.Euler(0.0f, 0.0f, z);
                        transform.position = pos00;
                        transform.rotation = rot;
                    }
                },
                1.0f, throwDuration).SetEase(throwEase).OnComplete(() =>
                {
                    // Deactivating here hides the dagger after the flight; the disappear tween's
                    // OnStart turns it back on.
                    gameObject.SetActive(false);
                });
            }
            return DaggerAppearTween;
        }

        public override Tween CreateDisappearTween(float duration, Ease easeFunc)
        {
            var    slot       = _statProvider.GetMountingSlot(_rangedWeapon.InstancedItem);
            var    slotItemTf = slot.ItemTransform.transform;
            // Uses disappearDuration and disappearEase rather than the passed arguments. Each tick
            // copies the slot item's pose, with offsetMountingRotation added, for as long as that
            // transform exists.
            Tween _throwTween = DOTween.To(() => 0, _ =>
                {
                    if (slotItemTf)
                    {
                        transform.position = slotItemTf.position;
                        transform.rotation = slotItemTf.rotation * Quaternion.Euler(offsetMountingRotation);
                    }

                },
                1.0f, disappearDuration).SetEase(disappearEase).OnStart(() =>
                {
                    gameObject.SetActive(true);
                    if (disappearFeedbacks != null)
                    {
                        disappearFeedbacks.PlayFeedbacks();
                    }
                });
            return _throwTween;
        }

        private void UpdatMatrix(float3 targetPosition,
                                         out float3 direction,
                                         out Quaternion rotMatrix,
                                         out Matrix4x4 xTrans)
        {
            // Rebuilds where the anchor would be if it had kept its appear-time offset from the
            // hero, then builds the same frame as CreateAppearTween around that point, still aimed
            // at the original targetPosition.
            float3 heroPos = (float3)_heroPositionProvider.GetTargetPosition() - anchorTranslation;
            direction = math.normalizesafe((targetPosition - heroPos).toPinnedY(), _heroPositionProvider.GetTargetForward());
            rotMatrix = Quaternion.LookRotation(direction, Vector3.up);
            xTrans    = Matrix4x4.TRS(heroPos - (float3)(rotMatrix * (Vector3)anchorPosMatrix), rotMatrix, Vector3.one);
        }
    }

}
