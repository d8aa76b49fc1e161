/*
 * Defines the concrete weapon elements for the attack and mounted pair. AttackWeapon drives a
 * scene object, its material and a matching ECS entity together. Showing or hiding it toggles the
 * GameObject and enables or disables the entity, and its setters copy the transform into the
 * entity's Translation and Rotation. Its transitions either tween the material's dissolve value or
 * drive an ItemTransformBlend built from the transform and its mounting slot. MountedWeapon only
 * tweens the dissolve value of its item's instanced material and forces every transition to
 * Dissolve.
 */
using DG.Tweening;
using Unity.Entities;
using UnityEngine;
using Unity.Mathematics;
using Unity.Transforms;
namespace NORDEVEX
{
    public class AttackWeapon : PamWeaponElement
    {
        private readonly Transform _transform;

        private readonly Material _weaponMaterial;

        private readonly IMountingSlot _slot;

        private Entity _entity;
        private EntityManager _entityManager;

        public AttackWeapon(Transform trans, Material mat, Entity entity, IMountingSlot slot)
        {
            _transform = trans;
            _weaponMaterial = mat;
            _entity = entity;
            _slot = slot;
            // Uses the default injection world's EntityManager, so the entity is expected to live
            // in that world.
            _entityManager = World.DefaultGameObjectInjectionWorld.EntityManager;
        }

        public override void Show()
        {
            StopTransition();
            _transform.gameObject.SetActive(true);

            if (_entityManager.Exists(_entity))
                _entityManager.SetEnabled(_entity, true);
            
            _weaponMaterial.SetFloat(DissolveIntensityID, 0);
        }

        public override void Hide()
        {
            StopTransition();
            _transform.gameObject.SetActive(false);

            if (_entityManager.Exists(_entity))
                _entityManager.SetEnabled(_entity, false);
        }


        public override Tween DOShow(float duration)
        {
            StopTransition();
            // Show activates and enables everything and resets dissolve to 0 before the
            // mode-specific start value is applied.
            Show();
            switch (_transitionMode)
            {
                case PamTransitionMode.Dissolve:
                {
                    // Jumps to fully dissolved, then tweens to 0 so that the weapon fades in over
                    // the duration.
                    _weaponMaterial.SetFloat(DissolveIntensityID, 1f);
                    return SetTransition(_weaponMaterial.DOFloat(0, DissolveIntensityID, duration));
                }
                case PamTransitionMode.Blend:
                {
                    var blender = CreateBlender();
                    // The blend weight runs from 1 at the start of a show to 0 at its end, the
                    // reverse of DOHide.
                    blender.ApplyWeight(1);
                    return SetTransition(blender.DoBlendWeight(1f, 0f, duration));
                }
                default:
                    throw new System.ArgumentOutOfRangeException();
            }
        }

        public override Tween DOHide(float duration)
        {
            StopTransition();
            Tween tween;
            switch (_transitionMode)
            {
                case PamTransitionMode.Dissolve:
                    tween = SetTransition(_weaponMaterial.DOFloat(1, DissolveIntensityID, duration));
                    break;
                case PamTransitionMode.Blend:
                    CreateBlender().ApplyWeight(0);
                    tween = SetTransition(CreateBlender().DoBlendWeight(0f, 1f, duration));
                    break;
                default:
                    throw new System.ArgumentOutOfRangeException();
            }

            // The object and entity are deactivated only after the tween completes; if
            // StopTransition kills the tween first, they stay active.
            tween.OnComplete(Hide);
            return tween;
        }

        public AttackWeapon SetPosition(Vector3 position)
        {
            _transform.position = position;
            // The Translation write is skipped when the entity is missing or lacks the component,
            // so the GameObject still moves.
            if (_entityManager.Exists(_entity) && _entityManager.HasComponent<Translation>(_entity))
            {
                _entityManager.SetComponentData(_entity, new Translation { Value = _transform.position });
            }
            return this;
        }

        public AttackWeapon SetRotation(Quaternion rotation)
        {
            _transform.rotation = rotation;
            if (_entityManager.Exists(_entity) && _entityManager.HasComponent<Translation>(_entity))
            {
                _entityManager.SetComponentData(_entity, new Rotation() { Value = _transform.rotation });
            }
            return this;
        }

        public AttackWeapon SetScale(float scale)
        {
            _transform.localScale = scale * Vector3.one;
            return this;
        }

        public AttackWeapon ResetPosition() => SetPosition(_pamWeapon.Mounted.GetPosition());

        public AttackWeapon ResetRotation() => SetRotation(_pamWeapon.Mounted.GetRotation());

        public AttackWeapon ResetScale() => SetScale(Vector3.one.x);

        /// <summary>
        /// The reset methods copy the mounted form's world position and rotation and set the scale
        /// to 1 (Vector3.one.x), chaining through the fluent setters.
        /// </summary>
        public AttackWeapon ResetTransform() => ResetPosition().ResetRotation().ResetScale();

        public void SetDamage(float damage)
        {
            // GetComponentData throws if the entity is missing or has no EnemyProjectileComponent;
            // it returns a struct copy, so the changed damage must be written back.
            var getEnemyProjectile = _entityManager.GetComponentData<EnemyProjectileComponent>(_entity);
            getEnemyProjectile.damage = damage;
            _entityManager.SetComponentData(_entity, getEnemyProjectile);
        }

        private ItemTransformBlend CreateBlender()
        {
            // A new blender is built and rebuilt on every call; none is cached between
            // transitions.
            var blend = new ItemTransformBlend(_transform, _slot)
            {
                UpdateTarget = true
            };
            blend.Rebuild();
            return blend;
        }
    }

    public class MountedWeapon : PamWeaponElement
    {
        private MountedItem _item;

        public MountedWeapon(MountedItem item)
        {
            _item = item;
        }

        public override void Show()
        {
            StopTransition();
            // Visibility is controlled only through the dissolve value; the item's GameObject is
            // not deactivated here.
            _item.InstancedMaterial.SetFloat(DissolveIntensityID, 0);
        }

        public override void Hide()
        {
            StopTransition();
            _item.InstancedMaterial.SetFloat(DissolveIntensityID, 1);
        }

        public override Tween DOShow(float duration)
        {
            StopTransition();
            Tween tween;
            switch (_transitionMode)
            {
                case PamTransitionMode.Dissolve:
                    tween = SetTransition(_item.InstancedMaterial.DOFloat(0,DissolveIntensityID,duration));
                    break;
                case PamTransitionMode.Blend:
                    // Blend is rejected like an unknown mode. SetTransitionMode cannot set it, but
                    // the base DOShow and DOHide overloads that take a mode still can.
                    throw new System.ArgumentOutOfRangeException();
                default:
                    throw new System.ArgumentOutOfRangeException();
            }

            return tween;
        }

        public override Tween DOHide(float duration)
        {
            StopTransition();
            Tween tween;
            switch (_transitionMode)
            {
                case PamTransitionMode.Dissolve:
                    tween = SetTransition( _item.InstancedMaterial.DOFloat(1,DissolveIntensityID,duration));
                    break;
                case PamTransitionMode.Blend:
                    throw new System.ArgumentOutOfRangeException();
                default:
                    throw new System.ArgumentOutOfRangeException();
            }

            return tween;
        }

        public override T SetTransitionMode<T>(PamTransitionMode mode)
        {
            // Any requested mode is replaced with Dissolve, which keeps this element in the only
            // mode its tweens support.
            mode = PamTransitionMode.Dissolve;
            return base.SetTransitionMode<T>(mode);
        }
        
        public Vector3 GetPosition() => _item.transform.position;

        public Quaternion GetRotation() => _item.transform.rotation;
    }
}
