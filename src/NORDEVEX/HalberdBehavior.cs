/*
 * Drives a melee weapon that alternates between two attack kinds, a thrust and a slash, chosen
 * from the weapon's attack count when each action begins. Setup reads a stationary damage bonus,
 * subscribes to the weapon's begin-action and attack-state events, and records the attack entity's
 * default box geometry. The isSlashAttack flag set on begin-action then steers damage
 * post-processing, range-based scaling of the attack transform and collider, blender settings,
 * enabling of the attack entity on triggers, and sound choice. UpdateWeaponTransOnCurve places the
 * weapon and trail along the cached slash curve each update, and Shutdown removes the handlers
 * that Setup added.
 */
using DG.Tweening;
using MoreMountains.Feedbacks;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using UnityEngine;
using VContainer;

namespace NORDEVEX
{
    public class HalberdBehavior : MeleeWeaponBehavior
    {
        #region Settings
        /// <summary>
        /// Hit interval given to slash attacks once PostProcessAttackComponent makes them
        /// multi-hit.
        /// </summary>
        [SerializeField] private float durationMultiHit = 0.02f;
        [SerializeField] private float rotationWeaponAxisZ = 90f;
        [SerializeField] private float scaleMinRemap = 0.4f;
        [SerializeField] private float scaleMaxRemap = 1.7f;
        /// <summary>
        /// Weapon range is clamped to [rangeMin, rangeMax] before every remap that uses these two,
        /// so the span must be non-zero for the unlerp in CustomDefaultScale.
        /// </summary>
        [SerializeField] private float rangeMin = 3f;
        [SerializeField] private float rangeMax = 3.9f;
        [SerializeField] private float scaleAnchorDistance = 1f;
        [SerializeField] private float maxScaleAttackTransform = 1.95f;
        [SerializeField] private bool thrustUseSlashScale = true;
        [SerializeField] private bool changeSizeCollider = true;
        [SerializeField] private bool limitSlashRange = true;
        /// <summary>
        /// Slash range factors: the max is applied at rangeMin and the min at rangeMax, see
        /// CustomWeaponRange.
        /// </summary>
        [SerializeField] private float scaleRangeSlashRemapMin = 0.335f;
        [SerializeField] private float scaleRangeSlashRemapMax = 0.523f;
        [SerializeField] private AudioBundle slashBundle;
        [SerializeField] private AudioBundle thrustBundle;
        [SerializeField] private AnimationCurve yRotCurve;
        [SerializeField] private AnimationCurve anchorWeaponCurve;
        [SerializeField] private AnimationCurve trailScaleCurve;
        [SerializeField] private AnimationCurve scaleCurve;
        #endregion
        [Inject] private IHeroMovementProvider _movementProvider;
        [Inject] protected IHeroPositionProvider _heroPositionProvider;

        /// <summary>
        /// Read once in Setup from the weapon's secondary stats, 0 when that key is absent.
        /// </summary>
        private float dmgBonus;
        private Transform _attackTrans;
        private StandardMeleeWeapon _meleeWeapon;
        private CachedSlashAttack cachedSlashAttackParam;
        private ItemTransformBlend _itemTransformBlend;
        private EntityManager entityManager;
        /// <summary>
        /// Multiplier on the slash anchor offset, set only in the slash branch of
        /// CustomDefaultScale; until then it is 0, which leaves the weapon exactly on the curve
        /// point.
        /// </summary>
        private float scaleDistanceAnchorByRange;
        private bool isSlashAttack;
        private BoxColliderDynamic _boxColliderDynamic;

        public override void Setup(ItemPlayerBase weaponPlayer)
        {
            base.Setup(weaponPlayer);
            var rarity = weapon.InstancedItem.Rarity;
            dmgBonus = InventoryItemData.GetKeyedTieredValue(weapon.WeaponData.secondaryStats, rarity, ItemStatID.BONUS_DAMAGE_STATIONARY, out float keyedTieredValue) ? keyedTieredValue : 0f;
            _meleeWeapon = (object)weaponPlayer as StandardMeleeWeapon;

            entityManager = World.DefaultGameObjectInjectionWorld.EntityManager;
            if (_meleeWeapon)
            {
                cachedSlashAttackParam = _meleeWeapon.CachedSlashAttackParam();
                // These handlers keep isSlashAttack and the blender in step with the weapon's
                // actions, and Shutdown must remove them.
                _meleeWeapon.OnAttackState += HandleFinishAttack;
                _meleeWeapon.OnBeginAction += HandleOnBeginAction;

                // When changeSizeCollider is false the helper is never created, and
                // ChangeNativeColliderSize returns before touching it.
                if (changeSizeCollider)
                {
                    _boxColliderDynamic = new BoxColliderDynamic();
                    // The attack transform's current x scale is passed as the reference scale for
                    // the default geometry.
                    _boxColliderDynamic.GetDefaultBoxGeometry(entityManager, _meleeWeapon.AttackEntity, _meleeWeapon.AttackTransform.localScale.x);

                }

            }

        }
        /// <summary>
        /// The stationary bonus is written onto the item only long enough for the stat provider to
        /// compute damage with it; DamageBonus is then set to 0 on every call, whichever branch
        /// ran.
        /// </summary>
        public override void PostProcessAttackComponent(ref AttackComponent attackComponent)
        {
            if (_movementProvider.IsStationary)
            {
                weapon.InstancedItem.DamageBonus = dmgBonus;
                attackComponent.damage = weapon.WeaponStatProvider.GetWeaponDamage(weapon.WeaponData, weapon.InstancedItem.Rarity, weapon.InstancedItem);

            }

            weapon.InstancedItem.DamageBonus = 0f;
            if (!isSlashAttack) return;
            // Slashes become multi-hit with a short hit duration; thrusts keep the component's own
            // values.
            attackComponent.multihit = true;
            attackComponent.duration = durationMultiHit;
        }
        public override bool UseProcBehavior()
        {
            return true;
        }

        public override void OnBeginAttack()
        {
            // Caches the transform that UpdateWeaponTransOnCurve moves; before this runs the
            // transform and trail updates are skipped.
            _attackTrans = null;
            _attackTrans = _meleeWeapon.AttackTransform;
        }
        public override void UpdateWeaponTransOnCurve(float x, Quaternion slashRot, ref WeaponTrailInfo trailInfo)
        {
            // Negative curve positions are clamped to 0 so sampling never goes before the curve
            // start.
            if (x < 0) x = 0;

            float3 localPosition = cachedSlashAttackParam.slashCurveCached.Sample(x);
       
            var heroPosition = (Vector3)_heroPositionProvider.TargetPosition3;
            // Curve samples are local to a frame at the hero position plus the cached pivot
            // offset, rotated by slashRot, with unit scale.
            var translationMatrix = Matrix4x4.TRS(heroPosition + cachedSlashAttackParam.curveConfigurationCached.pivotTranslation, slashRot, Vector3.one);
            var localPositionGlobal = translationMatrix.MultiplyPoint3x4(localPosition);

            // Weapon rotation is the slash rotation followed by a curve-driven yaw and a fixed
            // roll of rotationWeaponAxisZ degrees.
            Quaternion additionRotation = slashRot * Quaternion.Euler(0f, yRotCurve.Evaluate(x), rotationWeaponAxisZ);

            if (_attackTrans != null)
            {

                // The weapon is pushed out along its own forward axis by this distance: a curve
                // value of 0.5, scaleAnchorDistance 1 and scaleDistanceAnchorByRange 1.05 give
                // 0.525, and a trail curve value of 1 then gives a trail scale of 1.525.
                var remapValue = anchorWeaponCurve.Evaluate(x) * scaleAnchorDistance * scaleDistanceAnchorByRange;
                var anchorWeapon = localPositionGlobal + ((additionRotation * Vector3.forward) * remapValue);
                _attackTrans.position = anchorWeapon;
                _attackTrans.rotation = additionRotation;

                // The trail is anchored at the hero with the plain slash rotation, not at the
                // weapon.
                trailInfo.position = heroPosition;
                trailInfo.rotation = slashRot;
                trailInfo.scale = 1f + trailScaleCurve.Evaluate(x) * remapValue;
            
            }


            // The attack's force origin is moved to the hero on every update, so it follows the
            // hero through the swing.
            if (_meleeWeapon && entityManager.HasComponent<AttackComponent>(_meleeWeapon.AttackEntity))
            {
                var attackComponent = entityManager.GetComponentData<AttackComponent>(_meleeWeapon.AttackEntity);
                attackComponent.forceOrigin = _heroPositionProvider.TargetPosition3;
                entityManager.SetComponentData(_meleeWeapon.AttackEntity, attackComponent);
            }


        }


        /// <summary>
        /// The clamped range is mapped linearly from [rangeMin, rangeMax] to [defaultScale.x,
        /// maxScaleAttackTransform]; with default settings and defaultScale.x of 1, a range of 3.45
        /// gives a uniform scale of 1.475.
        /// </summary>
        public override void CustomDefaultScale(Vector3 defaultScale)
        {
            float range = _meleeWeapon.WeaponStatProvider.GetWeaponRange(_meleeWeapon.WeaponData, _meleeWeapon.InstancedItem.Rarity,_meleeWeapon.InstancedItem);
            range = math.clamp(range, rangeMin, rangeMax);
            var newScale = Vector3.one * math.remap(rangeMin, rangeMax, defaultScale.x, maxScaleAttackTransform, range);

            // Thrusts use either the range-based scale or the unchanged default scale, and never
            // update scaleDistanceAnchorByRange.
            if (!isSlashAttack)
            {
                if (_meleeWeapon)
                {
                    if (thrustUseSlashScale)
                    {
                        _meleeWeapon.AttackTransform.localScale = newScale;
                        ChangeNativeColliderSize(newScale.x);
                    }
                    else
                    {
                        _meleeWeapon.AttackTransform.localScale = defaultScale;
                        ChangeNativeColliderSize(defaultScale.x);
                    }

                }
                return;
            }

            // For slashes the clamped range is normalized to 0..1, shaped by scaleCurve and mapped
            // to [scaleMinRemap, scaleMaxRemap]; a curve value of 0.5 gives 1.05 with default
            // settings.
            var normalized = math.unlerp(rangeMin, rangeMax, range);
            var value = scaleCurve.Evaluate(normalized);
            scaleDistanceAnchorByRange = math.remap(0f, 1f, scaleMinRemap, scaleMaxRemap, value);

            if (_meleeWeapon)
            {
                _meleeWeapon.AttackTransform.localScale = newScale;
                ChangeNativeColliderSize(newScale.x);
            }
        }
        void ChangeNativeColliderSize(float scale)
        {
            if (!changeSizeCollider) return;
            _boxColliderDynamic.UpdateNativeColliderEntities(entityManager, _meleeWeapon.AttackEntity, scale);
        }

        /// <summary>
        /// The range is reduced only when AttackCount is odd: it is clamped and multiplied by a
        /// factor falling from 0.523 at rangeMin to 0.335 at rangeMax, so with default settings 3
        /// gives 1.569 and 3.9 gives about 1.31.
        /// </summary>
        public override float CustomWeaponRange(float originalRange)
        {

            if (!limitSlashRange) return originalRange;
            if (_meleeWeapon.AttackCount % 2 == 0) return originalRange;

            originalRange = math.clamp(originalRange, rangeMin, rangeMax);
            var scale = math.remap(rangeMin, rangeMax, scaleRangeSlashRemapMax, scaleRangeSlashRemapMin, originalRange);
            return originalRange * scale;
        }


        /// <summary>
        /// Only slashes keep the blender and turn on large-angle weighting; HandleFinishAttack
        /// turns it off and drops the reference when the slash finishes.
        /// </summary>
        public override void CustomBlender(ItemTransformBlend blender)
        {
            if (!isSlashAttack) return;

            _itemTransformBlend = blender;
            SetBlenderApplyWeightLargeAngle(true);
        }

        private void SetBlenderApplyWeightLargeAngle(bool value)
        {
            if (_itemTransformBlend != null)
            {
                _itemTransformBlend.EnableApplyWeightLargeAngle = value;
            }
        }

        void HandleOnBeginAction()
        {
            // Slash when AttackCount plus one is even, that is when AttackCount is odd, so
            // successive actions alternate between thrust and slash.
            isSlashAttack = (_meleeWeapon.AttackCount + 1) % 2 == 0;
        }

        void HandleFinishAttack(AttackState attackState)
        {
            if (!isSlashAttack) return;
            if (attackState == AttackState.Finish)
            {
                SetBlenderApplyWeightLargeAngle(false);
                _itemTransformBlend = null;
            }
        }


        public override void AttackTrigger(AttackTrigger trigger, AttackTriggerData triggerData)
        {
            if (!isSlashAttack)
            {
                return;
            }

            // IDs 0 and 2 disable the attack entity and ID 1 enables it; other IDs change nothing,
            // and thrusts never reach this point.
            if (trigger.triggerID == 0 || trigger.triggerID == 2)
            {
                TurnAttackEntity(false);
            }
            else if (trigger.triggerID == 1)
            {
                TurnAttackEntity(true);

            }
        }
        void TurnAttackEntity(bool value)
        {
            if (_meleeWeapon)
            {
                entityManager.SetEnabled(_meleeWeapon.AttackEntity, value);
                // On enabling, the entity's Translation is set 1000 units above the attack
                // transform's position.
                if (value)
                {
                    entityManager.SetComponentData(_meleeWeapon.AttackEntity, new @Translation
                    {
                        Value = _meleeWeapon.AttackTransform.position + new Vector3(0f,1000f,0f)
                    });
                }
               
            }
        }

        public override void PlayCustomAttackSound(ISoundPlayer soundPlayer)
        {
            // Unassigned bundles play nothing.
            if (soundPlayer != null)
            {
                if (isSlashAttack)
                {
                    if (slashBundle)
                    {
                        soundPlayer.PlayThrottledSFXSound(slashBundle);
                    }
                }
                else
                {
                    if (thrustBundle)
                    {
                        soundPlayer.PlayThrottledSFXSound(thrustBundle);
                    }
                }
            }

        }


        public override void Shutdown()
        {
           
            // Base shutdown runs first; if the weapon was not a StandardMeleeWeapon, no handlers
            // were added and none are removed.
            base.Shutdown();
         
            if (_meleeWeapon)
            {
                _meleeWeapon.OnAttackState -= HandleFinishAttack;
                _meleeWeapon.OnBeginAction -= HandleOnBeginAction;
            }
        }


    }
}
