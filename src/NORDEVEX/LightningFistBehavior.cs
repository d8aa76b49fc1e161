/*
 * Adds a lightning proc to a melee weapon: an attack trigger arms it, the next hit passed to
 * ProcOnHit fires it once, and the end of the action disarms it. Firing derives a range from the
 * weapon's range and area-of-effect stats, places a pooled explosion effect by the chosen source
 * and location policies, plays a sound and, after a short delay, spawns a fan of damage entities
 * from a prototype entity converted in Setup. Each spawned entity carries a shock status proc, a
 * limited lifetime and a box collider stretched along its facing. Shutdown removes the
 * end-of-action handler and stops pending spawn coroutines.
 */
using System;
using System.Collections;
using System.ComponentModel;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using UnityEngine;
using VContainer;
using quaternion = Unity.Mathematics.quaternion;

namespace NORDEVEX
{
    public sealed class LightningFistBehavior : MeleeWeaponBehavior
    {
        #region Settings
        [SerializeField] private AudioBundle audioBundle;
        /// <summary>
        /// Seconds before the effect returns to its pool; at 0 or below, the particle duration is
        /// read instead (see ExtractDuration).
        /// </summary>
        [SerializeField] private float durationPool = 0.35f;
        [SerializeField] private GameObject explosionPrefab;
        [SerializeField] private GameObject castingEntityPrefab;
        /// <summary>
        /// Number of entities fanned over arcEntitiesLightning degrees around the attack direction
        /// on each proc.
        /// </summary>
        [SerializeField] private int amountEntitiesLightning = 4;
        [SerializeField] private float arcEntitiesLightning = 40f;
        [SerializeField] private float lifetimeLightning = 0.25f;
        /// <summary>
        /// Each spawned entity's collider Z length is the lightning range times this factor.
        /// </summary>
        [SerializeField] private float scaleLightningRangeEntity = 0.15f;
        [SerializeField] private float delaySpawnCasting = 0.08f;
        [SerializeField] private ImpactType procImpactType;
        [SerializeField] private ShakeType procShakeType = ShakeType.ELECTRIFY;
        [SerializeField] private bool useScaleProcDamage = true;
        [SerializeField] private float scaleProcDamage = 0.5f;
        [SerializeField] private bool procKnockBack = false;
        [SerializeField] private bool entityDiscard = true;
        /// <summary>
        /// Height forced onto the struck entity's position, and onto the proc point when
        /// configHitPinYPosition is set.
        /// </summary>
        [SerializeField] private float hitPinY = 0.85f;
        [SerializeField] private SourcePolicy sourcePolicy;
        [SerializeField] private bool configHitPinYPosition;
        private enum SourcePolicy { HitPosition, EntityPosition }
        [SerializeField] private LocationPolicy locationPolicy = LocationPolicy.AlongFist;
        private enum LocationPolicy { OnFistFixed, AlongFist, HitPosition }
        [SerializeField] private Vector3 offsetFxRotation = new Vector3(0f, 0f, 90f);
        [SerializeField] private float fixedFistDistance;
        [SerializeField] private bool turnOffHandleVisualLightningByRange;
        /// <summary>
        /// Lightning range is clamped to this interval and then mapped onto fxScaleMinMax for the
        /// effect scale.
        /// </summary>
        [SerializeField] private Vector2 rangeMinMax = new Vector2(7.2f, 10.2f);
        [SerializeField] private Vector2 fxScaleMinMax = new Vector2(0.75f, 1f);
        #endregion
        [Inject] private IEntityPropProvider _entityPropProvider;
        [Inject] private IProximityProvider _proximityProvider;
        [Inject] private ISoundPlayer _soundPlayer;
        private BoxColliderDynamic _boxColliderDynamic;
        private StandardMeleeWeapon _standardMeleeWeapon;
        /// <summary>
        /// Set once the particle duration has been read; the value from the first effect is reused
        /// afterwards.
        /// </summary>
        private bool _extracted;
        private float _extractedDuration;
        private Entity attackEntity;
        /// <summary>
        /// Armed by AttackTrigger and cleared by the first proc or by the end of the action, so
        /// each trigger yields at most one lightning.
        /// </summary>
        private bool canProcTrigger;
        /// <summary>
        /// Stored at the trigger and read later for effect rotation and for fanning spawned
        /// entities, including after the spawn delay.
        /// </summary>
        private Vector3 atkDirection;
        private EntityManager entityManager;
        public override void Setup(ItemPlayerBase weaponPlayer)
        {
            base.Setup(weaponPlayer);
            // Prototype that every spawned lightning entity is instantiated from.
            attackEntity = _entityPropProvider.ConvertEntity(castingEntityPrefab);
            entityManager = World.DefaultGameObjectInjectionWorld.EntityManager;

            _boxColliderDynamic = new BoxColliderDynamic();
            // Default geometry is captured at scale 1; spawned entities then have only their Z
            // dimension changed.
            _boxColliderDynamic.GetDefaultBoxGeometry(World.DefaultGameObjectInjectionWorld.EntityManager, attackEntity, 1f);

            _standardMeleeWeapon = (object)weaponPlayer as StandardMeleeWeapon;
            if (_standardMeleeWeapon)
            {
                _standardMeleeWeapon.OnEndAction += OnEndActionHandle;
            }
        }

        public override void Shutdown()
        {

            base.Shutdown();
            if (_standardMeleeWeapon)
            {
                _standardMeleeWeapon.OnEndAction -= OnEndActionHandle;
            }

            StopAllCoroutines();
        }

        void OnEndActionHandle() => canProcTrigger = false;

        public override void AttackTrigger(AttackTrigger trigger, AttackTriggerData triggerData)
        {
            canProcTrigger = true;
            atkDirection = triggerData.attackDirection;
        }

        void LightningSpawn(ProcPoint procPoint)
        {
            float weaponRange = weapon.WeaponStatProvider.GetWeaponRange(weapon.WeaponData, weapon.InstancedItem.Rarity, weapon.InstancedItem);
            float addAOE = weapon.WeaponStatProvider.GetWeaponAreaOfEffect(weapon.WeaponData, weapon.InstancedItem.Rarity, weapon.InstancedItem);
            // Area of effect scales the range before clamping: range 6 with 0.5 area gives 9, an
            // entity length of 1.35 and an effect scale of 0.9 with default settings.
            float lightningRange = math.clamp(weaponRange * (1f + addAOE), rangeMinMax.x, rangeMinMax.y);
            float entityLightningRange = CalcLightningRangeEntity(lightningRange);
            float vfxLightningRange = CalcLightningRangeVfx(lightningRange);
            // hitPos is the struck entity's position at a fixed height, while pinPosition keeps
            // the proc point's own height unless configHitPinYPosition is set.
            Vector3 hitPos = procPoint.entityPosition;
            hitPos.y = hitPinY;
            Vector3 pinPosition = procPoint.position;

            if (configHitPinYPosition)
            {
                pinPosition.y = hitPinY;
            }

            Vector3 referencePosition = sourcePolicy switch
            {
                SourcePolicy.HitPosition => pinPosition,
                SourcePolicy.EntityPosition => hitPos,
                _ => throw new InvalidEnumArgumentException(),
            };

            Vector3? attackTransformPos = null;
            Quaternion? attackTransformRot = null;
            if (_standardMeleeWeapon && _standardMeleeWeapon.AttackTransform)
            {

                attackTransformPos = _standardMeleeWeapon.AttackTransform.position;
                attackTransformRot = _standardMeleeWeapon.AttackTransform.rotation;
            }


            // Without a StandardMeleeWeapon that has an attack transform this throws, and no
            // effect, sound or entity is produced.
            if (attackTransformPos == null) throw new ArgumentNullException();

            HandleLightningFX(referencePosition, attackTransformPos.Value, attackTransformRot.Value, vfxLightningRange, out Vector3 fxPosition);

            if (audioBundle != null)
            {
                _soundPlayer.PlayThrottledSFXSound(audioBundle);
            }

            // Entities start at the effect position, not the hit point, so the location policy
            // also decides where the damage entities spawn.
            StartCoroutine(SpawCastingEntityRoutine(procPoint, fxPosition, entityLightningRange));
        }

        IEnumerator SpawCastingEntityRoutine(ProcPoint procPoint, Vector3 fxPosition, float lightningRangeEntity)
        { 
            // After the delay all entities spawn in one frame; atkDirection is read at that
            // moment, so a new trigger during the delay changes their directions.
            yield return new WaitForSeconds(delaySpawnCasting);

            for (int i = 0; i < amountEntitiesLightning; i++)
            {
                SpawnCastingEntity(procPoint.enProc, fxPosition, lightningRangeEntity, i);
            }

          
        }

        public override void ProcOnHit(ProcPoint procPoint)
        {
            if (canProcTrigger)
            {
                LightningSpawn(procPoint);
                canProcTrigger = false;
            }
        }

        /// <summary>
        /// A positive durationPool wins; otherwise the main particle duration of the first effect
        /// passed in is read once and reused for every later effect.
        /// </summary>
        float ExtractDuration(GameObject expObj)
        {
            if (durationPool > 0f)
            {
                return durationPool;
            }

            if (!_extracted)
            {
                _extractedDuration = expObj.GetMainParticleDuration(1f);
                _extracted = true;
            }


            return _extractedDuration;
        }

        void SpawnCastingEntity(Entity enProc, Vector3 triggerPos, float lightningRange, int index)
        {
            var weaponStatProvider = weapon.WeaponStatProvider;
            var weaponData = weapon.WeaponData;
            var instanceItem = weapon.InstancedItem;

            // Each instance copies the prototype converted in Setup and is placed at the effect
            // position.
            var tmpEntity = entityManager.Instantiate(attackEntity);
            entityManager.SetComponentData(tmpEntity, new Translation { Value = triggerPos });

            // Index i of the count picks the i-th direction spread across the arc around
            // atkDirection; LookRotation points the entity's local Z along it, the same axis the
            // collider is stretched on below.
            Vector3 rotationDirection = RGUtility.SpreadedDirectionInArc(atkDirection, arcEntitiesLightning, index, amountEntitiesLightning);
            entityManager.SetComponentData(tmpEntity, new Rotation { Value = quaternion.LookRotation(rotationDirection, math.up()) });

            // Proc damage is either a fraction of main damage (40 at 0.5 gives 20) or the weapon's
            // second damage value.
            var damage = useScaleProcDamage ? weaponStatProvider.GetWeaponDamage(weaponData, instanceItem.Rarity, instanceItem) * scaleProcDamage
                : weapon.WeaponStatProvider.GetWeaponSecondDamage(weaponData, instanceItem.Rarity, instanceItem);


            // Passthrough count is set very high with multihit off; knockback is 0 unless
            // procKnockBack is set, and the proc entity is passed on only when discarding is
            // enabled.
            AttackComponent atk = new AttackComponent
            {
                weapon = weaponData.ItemID,
                itemInstanceID = instanceItem.InstanceID,
                impactType = procImpactType,
                shakeType = procShakeType,
                alwayPassthrough = false,
                passthroughCount = 100000,
                manually = true,
                multihit = false,
                damage = damage,
                force = procKnockBack ? weaponStatProvider.GetWeaponKnockback(weaponData, instanceItem.Rarity) : 0f,
                forceOrigin = triggerPos.ToPinnedY(),
                critChance = weaponStatProvider.GetWeaponCritChance(weaponData, instanceItem.Rarity, instanceItem),
                critModifier = weaponStatProvider.GetWeaponCritModifier(weaponData, instanceItem.Rarity, instanceItem),
                useDiscardAtk = entityDiscard,
                enProc = entityDiscard ? enProc : Entity.Null

            };

            // Shock data is filled first, then the shared post-processing adds lifesteal, kill
            // tracking and super-crit values before the component is written.
            PostProcessStatusProcData(ref atk);
            PostprocessBehaviorAttackComponent(ref atk);

            entityManager.SetComponentData(tmpEntity, atk);
            // Lifetime and total lifetime both start at lifetimeLightning, with keepAlive off.
            entityManager.SetComponentData(tmpEntity, new LifeTimeComponent
            {
                lifetime = lifetimeLightning,
                totalLifetime = lifetimeLightning,
                keepAlive = false
        
            });

            _boxColliderDynamic.ChangeOneDimensionEntityCollider(entityManager, tmpEntity, BoxColliderDynamic.Dimension.Z, lightningRange);
        }

        float CalcLightningRangeEntity(float range) => range * scaleLightningRangeEntity;
        float CalcLightningRangeVfx(float range) => math.remap(rangeMinMax.x, rangeMinMax.y, fxScaleMinMax.x, fxScaleMinMax.y, range);

        void HandleLightningFX(Vector3 hitPos, Vector3 attackTransformPos, Quaternion attackTransformRot, float lightningRange, out Vector3 fxPosition)
        {
            HandlePositionRotationLightningFX(hitPos, attackTransformPos, attackTransformRot, out GameObject expObj, out fxPosition);
            HandleVisualLightningFX(expObj, lightningRange);
        }

        void HandlePositionRotationLightningFX(Vector3 hitPos, Vector3 attackTransformPos, Quaternion attackTransformRot,
            out GameObject expObj, out Vector3 fxPosition)
        {
            Vector3 forwardAlongFist = attackTransformRot * Vector3.forward;
            Plane fistPlane = new Plane(forwardAlongFist, hitPos);
            // The closest point on the plane through the reference point, with the fist's forward
            // as normal, is the attack transform slid along its forward axis to the reference's
            // depth.
            Vector3 closestHit = fistPlane.ClosestPointOnPlane(attackTransformPos);

            // AlongFist and OnFistFixed orient the effect with the attack transform, HitPosition
            // with the stored attack direction, and each adds offsetFxRotation.
            var (fxPos, rotation) = locationPolicy switch
            {
                LocationPolicy.AlongFist => (closestHit, attackTransformRot * Quaternion.Euler(offsetFxRotation)),
                LocationPolicy.OnFistFixed => (attackTransformPos + (forwardAlongFist * fixedFistDistance), attackTransformRot * Quaternion.Euler(offsetFxRotation)),
                LocationPolicy.HitPosition => (hitPos, Quaternion.LookRotation(atkDirection, Vector3.up) * Quaternion.Euler(offsetFxRotation)),
                _ => throw new InvalidEnumArgumentException(),
            };

            expObj = PoolManager.GetPool(explosionPrefab).RetrieveObject(fxPos, rotation);
            // The effect is queued to return to its pool after ExtractDuration seconds.
            DelayedPoolManager.Instance.AddToPoolLater(expObj, ExtractDuration(expObj));
            fxPosition = fxPos;
        }

        void HandleVisualLightningFX(GameObject expObj, float lightningRange)
        {
            // With the flag set, the pooled effect keeps whatever scale it already has.
            if (turnOffHandleVisualLightningByRange) return;
            expObj.transform.localScale = Vector3.one * lightningRange;
        }

        void PostProcessStatusProcData(ref AttackComponent atk)
        {
            atk.hasProc = true;
            // Shock is applied at chance 1; its duration comes from the item's tiered
            // STATUS_EFFECT_DURATION stat, or 0.3 when that stat is absent.
            atk.procData.statusEffectID = StatusEffectID.SHOCK;
            atk.procData.chance = 1f;
            atk.procData.indicatorParameter = 0;


            atk.procData.duration = InventoryItemData.GetKeyedTieredValue(weapon.WeaponData.secondaryStats, weapon.InstancedItem.Rarity,
                ItemStatID.STATUS_EFFECT_DURATION, out float tmp) ? tmp : 0.3f;


        }

    }
}
