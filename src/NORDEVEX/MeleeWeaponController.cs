/*
 * Base class for melee weapon visuals. SetUp must run first: it stores the weapon and resolves its
 * mounting slot. Until then Update does nothing. After that, whenever the weapon is not in action,
 * Update snaps this object onto the slot's mounted item, hides that item if asked, then calls the
 * OnUpdate hook. Most other members are empty virtual hooks, and by default CreateAttackEntity
 * returns Entity.Null.
 */
using MagicaCloth;
using Unity.Entities;
using Unity.Mathematics;
using Dreamteck.Splines;
using DG.Tweening;
using UnityEngine;
using VContainer;

namespace NORDEVEX
{
    public abstract class MeleeWeaponController : MonoBehaviour
    {
        protected static readonly int ResetID = Animator.StringToHash("Reset");

        protected static readonly int AttackID = Animator.StringToHash("Attack");

        [SerializeField] protected Renderer targetRenderer;

        [SerializeField] protected GameObject attackEntityPrefab;

        [SerializeField] protected bool alwaysHideMountedItem;
        [SerializeField] protected bool useAttackCurve;

        [SerializeField] protected float attackCurveScale = 1.5f;
        [SerializeField] protected VectorStream3 attackCurve;

        protected StandardMeleeWeapon _weapon;
        protected IMountingSlot _slot;
        public bool UseAttackCurve => useAttackCurve;

        public bool HandleWeaponVisiblity => true;

        public virtual void SetUp(StandardMeleeWeapon weapon)
        {
            _weapon = weapon;
            // Update dereferences _slot as soon as _weapon is non-null, so both are assigned
            // together here.
            _slot = weapon.WeaponStatProvider.GetMountingSlot(weapon.InstancedItem);
        }

        public Material CreateWeaponMaterial()
        {
            // Reading Renderer.material gives this renderer its own material instance, so changes
            // to it leave the shared asset untouched.
            return targetRenderer.material;
        }

        public virtual Entity CreateAttackEntity()
        {
            return Entity.Null;
        }

        private void Update()
        {
            if (_weapon == null) return;
            // While the weapon is in action, this step leaves the transform alone so other code
            // can move it.
            if (!_weapon.IsInAction)
            {
                transform.position = _slot.MountedItemTransform.position;
                transform.rotation = _slot.MountedItemTransform.rotation;
            }

            if (alwaysHideMountedItem)
            {
                // This runs every frame, so turning the item back on elsewhere lasts only until
                // the next Update.
                _slot.MountedItemTransform.gameObject.SetActive(false);
            }
            // Subclass logic runs after the follow step, so it sees the synced position and
            // rotation.
            OnUpdate();
        }

        protected virtual void OnUpdate()
        {
        }

        public void SetWeaponVisibility(bool turnOffGameObject)
        {
        }

        public virtual void SetAttackState()
        {
        }

        public virtual void ResetState()
        {
        }

        public virtual void SetEndState()
        {
        }

        public virtual void UpdateWeaponTransformOnCurve(float x, Matrix4x4 xTrans)
        {
        }
    }
}
