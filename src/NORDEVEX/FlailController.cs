/*
 * Drives a flail through an optional Animator and an IK target, and keeps a converted attack
 * entity following a container transform. SetUp subscribes to the weapon's events. Begin adjusts
 * animator speed and enters the attack state, and Anticipate also enters it. Finish and end both
 * reset, which also snaps the IK target to its rest transform. CreateAttackEntity instantiates and
 * converts the attack prefab but keeps its GameObject. OnUpdate then copies the container pose
 * onto it, and OnDestroy disposes the blob store and destroys that object.
 */
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;

namespace NORDEVEX
{
    public class FlailController : MeleeWeaponController
    {
        [Header("State Configuration")]
        [SerializeField]
        private float defaultAnimationStateTransitionDuration = 0.25f;

        [SerializeField]
        private bool useAnimator;

        [SerializeField]
        private Animator animator;

        [SerializeField]
        private Transform castingContainerTransform;

        [SerializeField]
        private Transform restStateIKTransform;

        [SerializeField]
        private Transform ikTargetTransform;

        [SerializeField]
        private bool isDebug;

        /// <summary>
        /// Created lazily on the first CreateAttackEntity and shared by later conversions.
        /// </summary>
        private BlobAssetStore _blobAssetStore;

        private Transform _castingTransform;

        public override void SetUp(StandardMeleeWeapon weapon)
        {
            base.SetUp(weapon);

            _weapon.OnEndAction += SetEndState;
            _weapon.OnBeginAction += HandleBeginAction;
            _weapon.OnAttackState += HandleAttackStateChance;
        }

        private void HandleAttackStateChance(AttackState state)
        {
            switch (state)
            {
                case AttackState.Anticipate:
                    SetAttackState();
                    break;
                case AttackState.Finish:
                    ResetState();
                    break;
            }
        }

        private void HandleBeginAction()
        {
            float fadeSpeed = _weapon.FadeSpeed;

            if (fadeSpeed != 0f)
            {
                // Example: 0.25 / fadeSpeed 0.5 gives an animator speed of 0.5. A fadeSpeed of
                // zero leaves the speed unchanged, which avoids dividing by zero.
                float duration = defaultAnimationStateTransitionDuration / fadeSpeed;
                animator.speed = duration;
            }

            SetAttackState();
        }

        public override Entity CreateAttackEntity()
        {
            if (_blobAssetStore == null)
            {
                _blobAssetStore = new BlobAssetStore();
            }

            GameObject go = Instantiate(attackEntityPrefab);
            var meshRenderer = go.GetComponentInChildren<MeshRenderer>();
            // Outside debug the mesh is hidden, so the kept GameObject stays invisible. In debug
            // it stays visible.
            if (meshRenderer != null && !isDebug)
            {
                meshRenderer.enabled = false;
            }

            var settings = GameObjectConversionSettings.FromWorld(World.DefaultGameObjectInjectionWorld,
                _blobAssetStore);
            Entity result = GameObjectConversionUtility.ConvertGameObjectHierarchy(go, settings);

            // The GameObject is kept after conversion so OnUpdate can move it with the container.
            _castingTransform = go.transform;
            if (meshRenderer != null && isDebug)
            {
                meshRenderer.enabled = true;
            }

            return result;
        }

        protected override void OnUpdate()
        {
            if (_castingTransform != null)
            {
                _castingTransform.position = castingContainerTransform.position;
                _castingTransform.rotation = castingContainerTransform.rotation;
            }
        }

        private void OnDestroy()
        {
            if (_blobAssetStore != null)
            {
                _blobAssetStore.Dispose();
            }

            if (_castingTransform != null)
            {
                Destroy(_castingTransform.gameObject);
            }
        }

        public override void SetAttackState()
        {
            if (useAnimator)
            {
                animator.SetBool(AttackID, true);
            }
        }

        public override void ResetState()
        {
            if (useAnimator)
            {
                animator.SetBool(AttackID, false);
                animator.SetTrigger(ResetID);
            }

            // The IK target returns to rest even when useAnimator is off.
            ikTargetTransform.position = restStateIKTransform.position;
        }

        public override void SetEndState()
        {
            ResetState();
        }

        public override void UpdateWeaponTransformOnCurve(float x, Matrix4x4 xTrans)
        {
            // The curve sample is scaled, placed by xTrans, then offset by the weapon's follow
            // translation to set the IK target.
            float3 attackTrans = attackCurve.Sample(x) * attackCurveScale;

            Vector3 attack = xTrans.MultiplyPoint3x4(attackTrans);
            ikTargetTransform.position = attack + _weapon.FollowTranslation;
        }
    }
}
