/*
 * A weapon's attack transform is replaced by a shared banner mesh with cloth simulation, and
 * attacks alternate between thrusts and slashes. Setup builds the shared banner once, gives its
 * root to the weapon as the attack transform, and subscribes to the start and end of each action.
 * HandleBeginBlend decides the attack kind, and every later callback reads it through
 * isSlashAttack. CustomWeaponRange computes the slash range, trail scale and first multi-hit
 * factor that CustomDefaultScale and PostProcessAttackComponent read, so it has to run before
 * them. Between attacks LateUpdate pins the banner to the mounting slot, while during slashes
 * UpdateWeaponTransOnCurve moves it along a cached curve around the hero.
 */
using MagicaCloth;
using Unity.Collections;
using Unity.Entities;
using Unity.Jobs;
using Unity.Mathematics;
using Unity.Physics;
using Unity.Transforms;
using UnityEngine;
using Unity.Collections.LowLevel.Unsafe;
using UnityEngine.Events;
using VContainer;
using Quaternion = UnityEngine.Quaternion;
using Random = UnityEngine.Random;

namespace NORDEVEX
{
    public class BannerOfHeavenBehavior : MeleeWeaponBehavior
    {
        [SerializeField]
        private Vector3 offsetRotationSlash = new Vector3(0, 90.0f, 0);

        [SerializeField]
        private Vector3 offsetRotationThrust = new Vector3(0, 90.0f, 90.0f);

        [SerializeField]
        private AudioBundle slashBundle;
        
        [SerializeField]
        private AudioBundle thrustBundle;
        
        [SerializeField]
        private BannerOfHeavenMeshCloth bannerOfHeavenMeshClothPrefab;
        
        /// <summary>
        /// Because this field is static, every instance of this behaviour shares one banner. The
        /// first Setup creates it, and Shutdown only deactivates it rather than destroying it.
        /// </summary>
        private static BannerOfHeavenMeshCloth bannerOfHeavenMeshCloth;

        private StandardMeleeWeapon standardMeleeWeapon;

        /// <summary>
        /// While this is true, LateUpdate snaps the attack transform to the mounting slot. It is
        /// false from the start of an action until its end.
        /// </summary>
        private bool follow = true;

        private UnityEngine.Transform originalAttackTransform;

        private UnityEngine.Transform mountingItemTransform;

        [SerializeField]
        private bool modifyRotationMounting = true;

        [SerializeField]
        private Vector2 rotationMounting = Vector2.zero;

        [VContainer.Inject]
        protected IWeaponStatProvider _statProvider;

        [VContainer.Inject]
        protected IHeroPositionProvider _heroPositionProvider;

        [SerializeField]
        private Vector3 meshClothScale;

        [SerializeField]
        private AnimationCurve blendSlashCurve;
        
        [SerializeField]
        [Range(0f, 1f)]
        private float thrustBlendBack;

        [SerializeField]
        private Vector2 blendSlash = new Vector2(0.35f, 0.85f);

        [SerializeField]
        private Vector2 attackSpeedClamp = new Vector2(0.3f, 0.8f);

        private UnityEngine.Transform magicaClothTrans;

        private UnityEngine.Transform flagTrans;
        
        private MagicaMeshCloth magicaMeshCloth;
        
        /// <summary>
        /// x holds the banner root's original local x scale and y holds the blade's, both reported
        /// by the banner's Setup. HandleBeginBlend reapplies them.
        /// </summary>
        private Vector2 defaultScaleInfo;

        private ItemTransformBlend _blender;

        /// <summary>
        /// This is the target scale for the detached cloth object. The blend callbacks write it and
        /// LateUpdate applies it every frame.
        /// </summary>
        private Vector3 currentLocalScale;

        private bool isSlashAttack;

        [SerializeField]
        private float rotationWeaponAxisZ;
        
        [SerializeField]
        private float startDistanceAnchorCurve = -0.75f;

        [SerializeField]
        private AnimationCurve yRotCurve;
        
        private CachedSlashAttack cachedSlashAttackParam;

        [SerializeField]
        private float minRangeSlash = 4.4f;
        
        [SerializeField]
        private float maxRangeCanScaleWeapon = 6f;

        [SerializeField]
        private float scaleBonusDistanceAnchorOffset = 1f;

        private float currentSlashRange;
        
        /// <summary>
        /// This is an extra push along the weapon's up axis, used once the slash range goes beyond
        /// what scaling alone can cover. CustomDefaultScale sets it.
        /// </summary>
        private float bonusDistanceAnchorToReachRangeSlash;

        [SerializeField]
        private float4 rangeSlashClamp = new float4(8, 25, 4.8f, 6.6f);
        
        [SerializeField]
        private float2 rangeSlashTrailScale = new float2(1.3f, 1.9f);

        private float trailSlashScale;

        [SerializeField]
        private float multiplierTrailScale = 1;

        [SerializeField]
        private bool changeSizeCollider = true;

        BoxColliderDynamic _boxColliderDynamic;

        [SerializeField]
        private float durationMultiHitBase = 0.1f;

        /// <summary>
        /// x and y bound the range-based multi-hit factor before it is divided by x. z feeds the
        /// frame-time factor in PostProcessAttackComponent.
        /// </summary>
        [SerializeField]
        private Vector3 multiHitParams = new Vector3(3.7f, 6.1f, 0.85f);

        EntityManager entityManager;

        /// <summary>
        /// CustomWeaponRange sets this range factor. It is 1 at the lowest clamped range and grows
        /// with range.
        /// </summary>
        float multiHitDecrease1;
        float multiHitDecrease2;

        public override void Setup(ItemPlayerBase weaponPlayer)
        {
            base.Setup(weaponPlayer);

            standardMeleeWeapon = weaponPlayer as StandardMeleeWeapon;
            
            if(bannerOfHeavenMeshCloth == null)
            {
                // The banner is only created once. SaveState records its starting scales so that
                // ResetState can undo what later attacks change.
                bannerOfHeavenMeshCloth = Instantiate(bannerOfHeavenMeshClothPrefab, Vector3.zero, Quaternion.identity);
                if(bannerOfHeavenMeshCloth)
                {
                    bannerOfHeavenMeshCloth.SaveState();
                }
                else
                {
                    throw new System.NullReferenceException();
                }
            }

            // The banner is reactivated on every Setup because Shutdown deactivates the shared
            // instance.
            bannerOfHeavenMeshCloth.gameObject.SetActive(true);

            if (standardMeleeWeapon != null)
            {
                originalAttackTransform = standardMeleeWeapon.AttackTransform;

                // The weapon's own attack visuals stay hidden except during actions:
                // HandleBeginBlend shows them and HandleEndBlend hides them again.
                originalAttackTransform.gameObject.SetActive(false);

                // This call swaps the weapon's AttackTransform for the banner root and detaches
                // the cloth object. From then on the cloth's scale has to be driven by hand
                // through currentLocalScale.
                bannerOfHeavenMeshCloth.Setup(out defaultScaleInfo, ref standardMeleeWeapon, out magicaClothTrans, out magicaMeshCloth, out flagTrans);

                // The cloth starts at its resting scale, which is the flag's world scale times the
                // z factor of meshClothScale.
                currentLocalScale = flagTrans.lossyScale * meshClothScale.z;

                var mountingSlot = _statProvider.GetMountingSlot(standardMeleeWeapon.InstancedItem);

                mountingItemTransform = mountingSlot.ItemTransform;

                if (modifyRotationMounting)
                {
                    Quaternion rootRot = mountingItemTransform.parent.parent.localRotation;
                    Quaternion itemRot = mountingItemTransform.localRotation;

                    // This cancels the yaw of the slot's grandparent and adds a quarter turn,
                    // keeping pitch and roll. The next line then adds a random yaw between
                    // rotationMounting.x and rotationMounting.y.
                    mountingItemTransform.localRotation = Quaternion.Euler(itemRot.eulerAngles.x, -rootRot.eulerAngles.y + 90.0f, itemRot.eulerAngles.z);
                    mountingItemTransform.localRotation = mountingItemTransform.localRotation * Quaternion.Euler(0, Random.Range(rotationMounting.x, rotationMounting.y), 0);
                }

                standardMeleeWeapon.OnBeginAction += HandleBeginBlend;

                standardMeleeWeapon.OnEndAction += HandleEndBlend;

                cachedSlashAttackParam = standardMeleeWeapon.CachedSlashAttackParam();
                
                entityManager = World.DefaultGameObjectInjectionWorld.EntityManager;

                // The collider helper is only created when resizing is on.
                // ChangeNativeColliderSize checks the same flag before using it.
                if (changeSizeCollider)
                {
                    _boxColliderDynamic = new BoxColliderDynamic();

                    _boxColliderDynamic.GetDefaultBoxGeometry(entityManager, standardMeleeWeapon.AttackEntity, originalAttackTransform.localScale.x);
                }
            }
        }

        public override void Shutdown()
        {
            base.Shutdown();
            
            if (standardMeleeWeapon)
            {
                standardMeleeWeapon.OnBeginAction -= HandleBeginBlend;

                standardMeleeWeapon.OnEndAction -= HandleEndBlend;
            }
            
            // Before the shared banner is hidden, its cloth is reparented and its saved pose
            // restored, so the next Setup starts from the saved state.
            if (bannerOfHeavenMeshCloth)
            {
                bannerOfHeavenMeshCloth.ResetState();
                
                bannerOfHeavenMeshCloth.gameObject.SetActive(false);
            }

            if (_blender != null)
            {
                // Clearing the delegate detaches OnApplyWeight, so the blender no longer drives
                // this behaviour.
                _blender.OnApplyWeight = null;

                _blender = null;
            }
        }
        
        /// <summary>
        /// The weapon gets back the original transform that the banner's Setup replaced.
        /// </summary>
        public override void PreShutdown()
        {
            standardMeleeWeapon.AttackTransform = originalAttackTransform;
        }
        
        public override void CustomTurnOffAttackEntity(ref EntityManager entityManager, Entity attackEntity)
        {
           entityManager.SetEnabled(attackEntity, false);
        }

        private void LateUpdate()
        {
            if (mountingItemTransform)
            {
                // The mounting item is hidden on every frame while the banner stands in for it.
                mountingItemTransform.gameObject.SetActive(false);
            }

            if (follow && mountingItemTransform && standardMeleeWeapon)
            {
                standardMeleeWeapon.AttackTransform.transform.position = mountingItemTransform.transform.position;

                standardMeleeWeapon.AttackTransform.transform.rotation = mountingItemTransform.transform.rotation;
            }

            // The cloth object has no parent after Setup, so this scale is applied on every frame
            // from currentLocalScale.
            if (magicaClothTrans)
            {
                magicaClothTrans.transform.localScale = currentLocalScale;
            }
        }

        private void HandleEndBlend()
        {
            if (mountingItemTransform && standardMeleeWeapon && standardMeleeWeapon.AttackTransform)
            {
                Vector3 localScaleItem = mountingItemTransform.transform.lossyScale;

                Vector3 localScaleAttackTrans = standardMeleeWeapon.AttackTransform.lossyScale;

                // The child's local scale is chosen so that its world scale matches the mounting
                // item's. With an item x of 2 and an attack transform x of 4, the child gets 0.5,
                // and 4 × 0.5 = 2. Only the x axes are compared, so uniform scales are assumed.
                Vector3 defaultScaleLocal = Vector3.one * localScaleItem.x / localScaleAttackTrans.x;

                if (standardMeleeWeapon.AttackTransform.childCount > 0)
                {
                    standardMeleeWeapon.AttackTransform.GetChild(0).transform.localScale = defaultScaleLocal;
                }
            }

            // The banner goes back to following the mounting slot. The blender callback stays
            // detached until the next CustomBlender call.
            follow = true;

            if (_blender != null)
            {
                _blender.OnApplyWeight = null;
                _blender = null;
            }

            if (magicaClothTrans)
            {
                Vector3 localScale = flagTrans.lossyScale;

                currentLocalScale = localScale * meshClothScale.z;

                magicaClothTrans.transform.localScale = currentLocalScale;
            }

            // Between actions the cloth has full blend weight; slashes lower it in OnApplyWeight.
            if (magicaMeshCloth)
            {
                magicaMeshCloth.UserBlendWeight = 1;
            }
            
            originalAttackTransform.gameObject.SetActive(false);
        }
        
        private void HandleBeginBlend()
        {
            if (mountingItemTransform && standardMeleeWeapon && standardMeleeWeapon.AttackTransform && standardMeleeWeapon.AttackTransform.childCount > 0)
            {
                // The banner root and blade are reset to the x scales saved by the banner's Setup.
                standardMeleeWeapon.AttackTransform.transform.localScale = Vector3.one * defaultScaleInfo.x;

                standardMeleeWeapon.AttackTransform.GetChild(0).transform.localScale = Vector3.one * defaultScaleInfo.y;
            }

            follow = false;

            // Odd attack counts are slashes and even counts are thrusts. AttackCount 1 gives (1 +
            // 1) % 2 = 0, a slash, and 0 gives 1, a thrust. CustomWeaponRange uses the matching
            // test AttackCount % 2 == 0 for thrusts.
            isSlashAttack = (standardMeleeWeapon.AttackCount + 1) % 2 == 0;
            
            originalAttackTransform.gameObject.SetActive(true);
        }
        
        public override Quaternion CustomOffsetRotation(float originalZEuler)
        {
            // The incoming z angle is ignored; only the attack kind picks the offset.
            return !isSlashAttack ? Quaternion.Euler(offsetRotationThrust) : Quaternion.Euler(offsetRotationSlash);
        }
        
        public override void CustomBlender(ItemTransformBlend blender)
        {
            _blender = blender;

            // This takes over the blender's weight callback until HandleEndBlend or Shutdown
            // clears it.
            _blender.OnApplyWeight += OnApplyWeight;
        }

        /// <summary>
        /// The blender calls this with its previous and current weight. The flag is scaled between
        /// a start factor and the resting z factor, and for slashes the cloth blend weight is also
        /// narrowed.
        /// </summary>
        private void OnApplyWeight(float previous, float current)
        {
            if (flagTrans)
            {
                Vector3 localScale = flagTrans.lossyScale;

                if (!isSlashAttack)
                {
                    // For thrusts, a rising weight below thrustBlendBack leaves the scale alone.
                    // Above it, the weight is remapped so the scale runs from the x factor to the
                    // z factor over the rest of the range. With thrustBlendBack 0.5 and a current
                    // weight of 0.75, the lerp factor is 0.5.
                    if (current > previous && current >= thrustBlendBack)
                    {
                        currentLocalScale = Vector3.Lerp(localScale * meshClothScale.x, localScale * meshClothScale.z, math.remap(
                            thrustBlendBack, 1, 0, 1, current));
                        return;
                    }

                    // While the weight is falling, the raw weight is used. Thrusts return before
                    // the cloth blend code.
                    if (current < previous)
                    {
                        currentLocalScale = Vector3.Lerp(localScale * meshClothScale.x, localScale * meshClothScale.z, current);
                    }
                    
                    return;
                }

                // Slashes grow from the y factor to the z factor in step with the weight.
                currentLocalScale = Vector3.Lerp(localScale * meshClothScale.y, localScale * meshClothScale.z, current);
            }
            
            // Slashes reach this code, and so does any attack when flagTrans is missing; the slash
            // check keeps thrusts out.
            if (magicaMeshCloth && isSlashAttack)
            {
                // Attack speed is clamped, normalized to 0..1, shaped by blendSlashCurve and
                // mapped into blendSlash to give a floor. The weight is then remapped from 0..1
                // onto that floor..1. With the defaults, a speed of 0.55 normalizes to 0.5. If the
                // curve returns 0.5, the floor is 0.6, and a weight of 0.5 yields 0.8.
                float attackSpeed = math.clamp(standardMeleeWeapon.WeaponStatProvider.GetWeaponAttackSpeed(standardMeleeWeapon.WeaponData, standardMeleeWeapon.InstancedItem.Rarity, standardMeleeWeapon.InstancedItem), attackSpeedClamp.x, attackSpeedClamp.y);

                float remapAttackSpeed = math.unlerp(attackSpeedClamp.x, attackSpeedClamp.y, attackSpeed);

                float evaluateStep1 = blendSlashCurve.Evaluate(remapAttackSpeed);

                float evaluateStep2 = math.lerp(blendSlash.x, blendSlash.y, evaluateStep1);

                magicaMeshCloth.UserBlendWeight = math.remap(0, 1, evaluateStep2, 1, current);
            }
        }
        public override bool UseProcBehavior()
        {
            return isSlashAttack;
        }

        public override void PostProcessAttackComponent(ref AttackComponent attackComponent)
        {
            if (isSlashAttack)
            {
                float attackSpeed = standardMeleeWeapon.WeaponStatProvider.GetWeaponAttackSpeed(standardMeleeWeapon.WeaponData, standardMeleeWeapon.InstancedItem.Rarity, standardMeleeWeapon.InstancedItem);

                // The frame-time factor only exceeds 1 when multiHitParams.z × smoothDeltaTime is
                // larger than the attack speed; otherwise it stays 1.
                multiHitDecrease2 = math.max(1.0f, multiHitParams.z * Time.smoothDeltaTime / attackSpeed);
                
                attackComponent.multihit = true;

                // Both factors shorten the multi-hit duration. At the top of the range,
                // multiHitDecrease1 is 6.1 / 3.7 ≈ 1.65, so 0.1 becomes about 0.061 while the
                // other factor is 1.
                attackComponent.duration = durationMultiHitBase * (1.0f / multiHitDecrease1) * (1.0f / multiHitDecrease2);
            }
        }
         
        public override void OnUpdateThrustAttack()
        {
            SyncOriginTransformAndAlternativeTransform();
        }

        public override void UpdateWeaponTransOnCurve(float x, Quaternion slashRot, ref WeaponTrailInfo trailInfo)
        {
            if (x < 0)
            {
                x = 0;
            }
                
            // The cached curve gives a point relative to the slash pivot, and the pivot matrix
            // places that point around the hero with the slash rotation. Negative x is clamped to
            // the start of the curve first.
            float3 posSwordWorldSpace = cachedSlashAttackParam.slashCurveCached.Sample(x);

            Vector3 posHero = _heroPositionProvider.TargetPosition3;
            Matrix4x4 pivotMatrix = Matrix4x4.TRS(posHero + cachedSlashAttackParam.curveConfigurationCached.pivotTranslation,slashRot, Vector3.one);
            Vector3 posSwordWorldSpace3 = pivotMatrix.MultiplyPoint3x4(posSwordWorldSpace);

            // The orientation combines three parts: the slash rotation, a yaw from yRotCurve at
            // this curve position together with a fixed z roll, and the offset for the attack
            // kind.
            Quaternion currentRot = slashRot * Quaternion.Euler(0, yRotCurve.Evaluate(x), rotationWeaponAxisZ) * (isSlashAttack ? Quaternion.Euler(offsetRotationSlash) : Quaternion.Euler(offsetRotationThrust));

            if (standardMeleeWeapon && standardMeleeWeapon.AttackTransform)
            {
                // The banner is pushed along its rotated up axis by the anchor distance plus any
                // bonus from CustomDefaultScale, so ranges beyond the scaling cap reach farther.
                standardMeleeWeapon.AttackTransform.position = posSwordWorldSpace3 +  currentRot * Vector3.up * (startDistanceAnchorCurve + bonusDistanceAnchorToReachRangeSlash);

                standardMeleeWeapon.AttackTransform.rotation = currentRot;

                // The same pose is copied to the hidden original attack transform.
                SyncOriginTransformAndAlternativeTransform();

                //trails
                trailInfo.position = posHero;
                trailInfo.scale = trailSlashScale * multiplierTrailScale;

                // The hero position becomes the attack's force origin. It is only written back
                // when the entity carries an AttackComponent.
                if (entityManager.HasComponent<AttackComponent>(standardMeleeWeapon.AttackEntity))
                {
                    AttackComponent att = entityManager.GetComponentData<AttackComponent>(standardMeleeWeapon.AttackEntity);
                    att.forceOrigin = posHero;
                    entityManager.SetComponentData(standardMeleeWeapon.AttackEntity, att);
                }
            }
        }

        void SyncOriginTransformAndAlternativeTransform()
        {
            originalAttackTransform.transform.position = standardMeleeWeapon.AttackTransform.position;

            originalAttackTransform.transform.rotation = standardMeleeWeapon.AttackTransform.rotation;
        }
        
        public override float CustomWeaponRange(float originalRange)
        {
            // Example: an original range of 16.5 sits midway between 8 and 25. That gives a slash
            // range of 5.7, a trail scale of 1.6 and a multiHitDecrease1 of 4.9 / 3.7 ≈ 1.32. All
            // three values are computed on every attack, but the slash range is only returned on
            // odd attack counts.
            float rangeClamp = math.clamp(originalRange, rangeSlashClamp.x, rangeSlashClamp.y);

            currentSlashRange = CalculateSlashRange(rangeClamp);

            trailSlashScale = CalculateSlashTrailScale(rangeClamp);

            multiHitDecrease1 = CalculateMultiHitDecrease1(rangeClamp);

            return standardMeleeWeapon.AttackCount % 2 == 0 ? originalRange : currentSlashRange;
        }
        
        public override void CustomDefaultScale(Vector3 defaultScale)
        {
            bonusDistanceAnchorToReachRangeSlash = 0;

            // This uses the last slash range whatever the attack kind. Up to minRangeSlash the
            // default scale is kept. Above it, the weapon scales by range / minRangeSlash, with
            // the range capped at maxRangeCanScaleWeapon, so 5.7 gives about 1.30. A range of 6.6
            // is capped at 6 / 4.4 ≈ 1.36, and the remaining 0.6, times
            // scaleBonusDistanceAnchorOffset, becomes the anchor bonus.
            if (currentSlashRange > minRangeSlash)
            {
                float scaleRun = math.clamp(currentSlashRange, minRangeSlash, maxRangeCanScaleWeapon) / minRangeSlash;

                defaultScale *= scaleRun;

                if (currentSlashRange <= maxRangeCanScaleWeapon)
                {
                    bonusDistanceAnchorToReachRangeSlash = 0;
                }
                else
                {
                    float extra = currentSlashRange - maxRangeCanScaleWeapon;
                    bonusDistanceAnchorToReachRangeSlash = extra * scaleBonusDistanceAnchorOffset;
                }
            }

            standardMeleeWeapon.AttackTransform.localScale = defaultScale;
            
            // The physics box is resized to the same x scale.
            ChangeNativeColliderSize(defaultScale.x);
        }

        float CalculateSlashRange(float rangeClamp)
        {
            return math.remap(rangeSlashClamp.x, rangeSlashClamp.y, rangeSlashClamp.z, rangeSlashClamp.w, rangeClamp);
        }
        
        float CalculateSlashTrailScale(float rangeClamp)
        {
            return math.remap(rangeSlashClamp.x, rangeSlashClamp.y, rangeSlashTrailScale.x, rangeSlashTrailScale.y, rangeClamp);
        }
        
        float CalculateMultiHitDecrease1(float rangeClamp)
        {
            return math.remap(rangeSlashClamp.x, rangeSlashClamp.y, multiHitParams.x, multiHitParams.y, rangeClamp) / multiHitParams.x;
        }
        
        void ChangeNativeColliderSize(float scale)
        {
            if (changeSizeCollider && standardMeleeWeapon)
            {
                _boxColliderDynamic.UpdateNativeColliderEntities(entityManager, standardMeleeWeapon.AttackEntity, scale);
            }
        }
        
        public override void AttackTrigger(AttackTrigger trigger, AttackTriggerData triggerData)
        {
            if (!isSlashAttack)
            {
                return;
            }

            // Only slashes react here. Triggers 0 and 2 turn the attack entity off, trigger 1
            // turns it on, and any other ID is ignored.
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
            if (standardMeleeWeapon)
            {
                entityManager.SetEnabled(standardMeleeWeapon.AttackEntity, value);
                
                // When the entity is enabled, its translation and rotation are copied from the
                // attack transform so it starts at the banner's current pose.
                if (value)
                {
                    entityManager.SetComponentData(standardMeleeWeapon.AttackEntity, new Translation{Value = standardMeleeWeapon.AttackTransform.position});
                    entityManager.SetComponentData(standardMeleeWeapon.AttackEntity, new Rotation{Value = standardMeleeWeapon.AttackTransform.rotation});
                }
            }
        }

        public override void PlayCustomAttackSound(ISoundPlayer soundPlayer)
        {
            if (soundPlayer != null)
            {
                // If the bundle for the current attack kind is missing, no sound plays.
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

        /// <summary>
        /// Each call widens the slash. It raises both ends of the mapped slash range, raises the
        /// trail multiplier while lowering the upper trail scale, and moves the anchor out by
        /// 0.125. DecreaseRadiusSlash inverts every step, up to float rounding. The new values take
        /// effect at the next CustomWeaponRange.
        /// </summary>
        public void IncreaseRadiusSlash()
        {
            multiplierTrailScale *= 1.065848f;
            rangeSlashTrailScale.y /= 1.0241137f;
            rangeSlashClamp.z *= 1.0241137f;
            rangeSlashClamp.w *= 1.0241137f;
            startDistanceAnchorCurve += 0.125f;
        }

        /// <summary>
        /// This undoes one IncreaseRadiusSlash step by applying the inverse of each change.
        /// </summary>
        public void DecreaseRadiusSlash()
        {
            multiplierTrailScale /= 1.065848f;
            rangeSlashTrailScale.y *= 1.0241137f;
            rangeSlashClamp.z /= 1.0241137f;
            rangeSlashClamp.w /= 1.0241137f;
            startDistanceAnchorCurve -= 0.125f;
        }
    }
}
