/*
 * Turns a melee swing into a chance-based ground-spike attack. When each attack starts, a roll
 * against the weapon's secondary chance picks either this behavior's slash curves or the weapon's
 * cached ones. On a proc swing, the trigger launches a spike VFX projectile and a damaging casting
 * entity along the attack direction, with the reach clipped to the level layout. Update then
 * spaces ground cracks along that line by distanceCrack, each a little larger than the last, and
 * grows the casting entity's box collider to match. Setup must run first, since it converts the
 * prefabs, resolves the weapon and caches the EntityManager.
 */
using System.Collections.Generic;
using MoreMountains.Feedbacks;
using Unity.Entities;
using UnityEngine;
using VContainer;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;
using Unity.Mathematics;
using Unity.Transforms;

namespace NORDEVEX
{
    public class SmashPunchCleaverBehavior : MeleeWeaponBehavior
    {
        [SerializeField] private AudioBundle audioBundle;
        [SerializeField] private ShakeType shakeType = ShakeType.SlashClosest;

        /// <summary>
        /// These curves replace the weapon's cached curves only on swings where the proc roll
        /// succeeds.
        /// </summary>
        [SerializeField] private VectorStream3 slashCurve;
        [SerializeField] private VectorStream3 slashLookAtCurve;
        [SerializeField] private TimingProfile timingProfile;

        [SerializeField]
        [ColorUsage(true, true)]
        public Color colorBase;
        #region Ground Crack
        [Header("Prototype Slash Curve")]
        [SerializeField] protected CurveConfiguration curveConfiguration;
        /// <summary>
        /// The order of this list matters: entries 0, 1 and 2 become the three crack entities, and
        /// GetRandomCrack pairs each index with a fixed prop ID.
        /// </summary>
        [SerializeField] private List<CustomObjectCrack> listPrefabs;
        #endregion

        #region Config Stage
        /// <summary>
        /// Converted into spikeVFXEntity, which is the moving projectile that shows the spike run.
        /// </summary>
        [SerializeField] private GameObject explosionPrefab;
        /// <summary>
        /// The height the trigger position is forced to before the spike is spawned.
        /// </summary>
        [SerializeField] private float pinYPosition;
        /// <summary>
        /// The order of the next timed crack while the spike is travelling; HandleEndAction resets
        /// it to 0.
        /// </summary>
        private int crackIndex;
        /// <summary>
        /// Countdown to the next timed crack. It is refilled with distanceCrack / speedSpike, which
        /// is the time the spike takes to cover one crack spacing.
        /// </summary>
        private float nextTimeSpawnCrack;
        /// <summary>
        /// Remaining spike travel time. While it is above zero, Update spawns timed cracks; at zero
        /// or below, Update uses the catch-up path instead.
        /// </summary>
        private float manualSpawnCrackTime;
        /// <summary>
        /// The reach actually used for this spike, after CheckCollider clips maxDistance against
        /// the level layout.
        /// </summary>
        private float _maxDistance;

        /// <summary>
        /// The upper bound on spike reach, and also on the number of one-unit steps CheckCollider
        /// tries.
        /// </summary>
        [SerializeField] private float maxDistance;

        /// <summary>
        /// Extra seconds added to the travel time when spike and crack lifetimes are computed.
        /// </summary>
        [SerializeField] private float lifeTimeOffset;
        #endregion
        #region Config control Ground crack
        [SerializeField] GameObject castingAttackPrefab;
        [Header("Config CrackAttack")]
        [SerializeField] private float pinPosYCrack;
        /// <summary>
        /// Spacing between cracks along the spike line. It also sets crack timing and
        /// maxCrackCount, and it is used as a divisor.
        /// </summary>
        [SerializeField] private float distanceCrack;
        [SerializeField] private float crackLifeTime;
        /// <summary>
        /// Scale for the current swing. OnBeginAttack resets it from startScale, and every crack
        /// compounds it by scalePrecent.
        /// </summary>
        private float _startScale;
        /// <summary>
        /// Fractional growth per crack: 0.1 turns a scale of 1 into 1.1, then 1.21, and so on.
        /// </summary>
        [SerializeField] private float scalePrecent;
        [SerializeField] private float distanceForwardOffset;
        [SerializeField] private float explosionForwardDistance = 0.5f;
        private Vector3 originPosition;
        private Vector3 originDirection;
        /// <summary>
        /// How many cracks a spike should leave after crack 0: _maxDistance / distanceCrack,
        /// rounded, minus one.
        /// </summary>
        private int maxCrackCount;
        /// <summary>
        /// Cracks counted so far in this run; Update compares it against maxCrackCount.
        /// </summary>
        private int currentCrackCount;
        /// <summary>
        /// The area-of-effect stat, read once in Setup; non-positive values are treated as 1.
        /// </summary>
        private float startScale;
        private float speedIncreaseOverTime = 1;
        #endregion
        /// <summary>
        /// The weapon's own slash settings, which are put back on swings that don't proc.
        /// </summary>
        private CachedSlashAttack cachedSlashAttackParam;
        /// <summary>
        /// Holds the casting prefab's default box geometry so that the collider of each spawned
        /// instance can be rescaled from it.
        /// </summary>
        private BoxColliderDynamic _boxColliderDynamic;
        private EntityManager em;
        /// <summary>
        /// The result of this swing's roll; AttackTrigger does nothing when it is false.
        /// </summary>
        private bool procChance;
        #region Register en
        private Entity spikeVFXEntity;
        private Entity groundCrackEntity;
        private Entity groundCrack01Entity;
        private Entity groundCrack02Entity;

        private Entity castingAttackEntity;
        /// <summary>
        /// The most recent casting instance. SpawnGroundCrack checks that it still exists before
        /// resizing its collider.
        /// </summary>
        private Entity castingAttackEntityInstance;
        #endregion
        /// <summary>
        /// Spike speed in units per second; dividing distances by it gives every timing used here.
        /// </summary>
        [SerializeField] private float speedSpike = 8f;
        #region Cache injects
        [Inject] private IEntityPropProvider _entityPropProvider;
        [Inject] private ICharacterActor _characterActor;
        [Inject] protected ISoundPlayer _soundPlayer;
        /// <summary>
        /// Resolved in Setup from the shared container and needed by CheckCollider.
        /// </summary>
        private ILevelLayoutProvider _levelLayoutProvider;
        #endregion
        private StandardMeleeWeapon _meleeWeapon;
        #region DataCrack
        [System.Serializable]
        public class CustomObjectCrack
        {
            public GameObject prefab;
            public EntityPropID propID;
        }

        #endregion
        public override void Setup(ItemPlayerBase weaponPlayer)
        {
            base.Setup(weaponPlayer);
            // Each prefab is converted into an entity prototype once here; later spawns copy it
            // with em.Instantiate.
            spikeVFXEntity = _entityPropProvider.ConvertEntity(explosionPrefab);
            if (listPrefabs.Count > 0 || listPrefabs != null)
            {
                // The first three list entries feed the three cases in GetRandomCrack.
                groundCrackEntity = _entityPropProvider.ConvertEntity(listPrefabs[0].prefab);
                groundCrack01Entity = _entityPropProvider.ConvertEntity(listPrefabs[1].prefab);
                groundCrack02Entity = _entityPropProvider.ConvertEntity(listPrefabs[2].prefab);

            }
            castingAttackEntity = _entityPropProvider.ConvertEntity(castingAttackPrefab);
            _levelLayoutProvider = CoreLifetimeScope.SharedContainer.Resolve<ILevelLayoutProvider>();

            if (weaponPlayer is StandardMeleeWeapon)
            {
                _meleeWeapon = weaponPlayer as StandardMeleeWeapon;
            }
            else
            {
                Debug.LogWarning("Invalid player");
            }

            // The weapon's own slash parameters are cached so that OnBeginAttack can restore them
            // after a proc swing.
            cachedSlashAttackParam = _meleeWeapon.CachedSlashAttackParam();
            // Get manager Entities processer
            em = World.DefaultGameObjectInjectionWorld.EntityManager;
            _boxColliderDynamic = new BoxColliderDynamic();
            // Records the casting prototype's box at scale 1, which later UpdateColliderEntity
            // calls scale from.
            _boxColliderDynamic.GetDefaultBoxGeometry(em, castingAttackEntity, 1f);

            startScale = weapon.WeaponStatProvider.GetWeaponAreaOfEffect(weapon.WeaponData, weapon.InstancedItem.Rarity, weapon.InstancedItem);
            // Without this guard, an area of zero would keep every crack and collider at size 0.
            startScale = startScale <= 0f ? 1f : startScale;
        }
        /// <summary>
        /// Clears the timed-crack state; Update calls it on every frame after the spike timer has
        /// run out.
        /// </summary>
        private void HandleEndAction()
        {
            manualSpawnCrackTime = 0;
            crackIndex = 0;
            nextTimeSpawnCrack = 0;
        }
        /// <summary>
        /// Runs in two phases driven by manualSpawnCrackTime. While the timer runs, one crack is
        /// spawned each time nextTimeSpawnCrack elapses, with a rising order. After the timer
        /// expires, cracks still short of maxCrackCount are spawned one per frame, continuing from
        /// the next unplaced order.
        /// </summary>
        private void Update()
        {
            if (manualSpawnCrackTime <= 0)
            {
                HandleEndAction();
                if (currentCrackCount < maxCrackCount)
                {
                    // In the catch-up path the order follows the count, so each crack lands at its
                    // own slot further along the line.
                    SpawnGroundCrack(currentCrackCount);
                    currentCrackCount++;
                }
                return;
            }

            if (manualSpawnCrackTime > 0)
            {
                manualSpawnCrackTime -= Time.deltaTime;
                if (nextTimeSpawnCrack > 0)
                {
                    nextTimeSpawnCrack -= Time.deltaTime;
                }
                else
                {
                    // The crack placed at spawn is order 0, so the first timed crack is order 1;
                    // both counters advance together here.
                    crackIndex++;
                    currentCrackCount++;
                    SpawnGroundCrack(crackIndex);
                    // The time for the spike to cover one spacing, for example 2 / 8 = 0.25 s.
                    nextTimeSpawnCrack = distanceCrack / speedSpike;
                }
            }
        }

        /// <summary>
        /// Rolls the proc for this swing. The chance is the weapon's SecondaryChance stat, or 1
        /// when the stat is absent, in which case every swing procs. Both branches pass a full
        /// curve set to SetSlashCurve, so the proc curves are replaced again on the next normal
        /// swing.
        /// </summary>
        public override void OnBeginAttack()
        {
            float bonnus = InventoryItemData.GetKeyedTieredValue(weapon.WeaponData.secondaryStats, weapon.InstancedItem.Rarity, ItemStatID.SecondaryChance, out float value) ? value : 1f;
            procChance = false;
            if (Random.Range(0, 1f) <= bonnus)
            {
                procChance = true;
            }
            CurveConfiguration curveConfiguration1 = procChance ? curveConfiguration : cachedSlashAttackParam.curveConfigurationCached;
            VectorStream3 slashCurve1 = procChance ? slashCurve : cachedSlashAttackParam.slashCurveCached;
            VectorStream3 slashLookAtCurve1 = procChance ? slashLookAtCurve : cachedSlashAttackParam.slashLookAtCurveCached;
            TimingProfile timingProfile1 = procChance ? timingProfile : cachedSlashAttackParam.timingProfileCached;
            // Proc swings use no mirroring and a downward trail.
            SlashMirrorMode slashMirrorMode = procChance ? SlashMirrorMode.None : cachedSlashAttackParam.slashMirrorCached;
            TrailPattern trailPattern = procChance ? TrailPattern.DownwardSlash : cachedSlashAttackParam.trailPatternCached;
            _meleeWeapon.SetSlashCurve(curveConfiguration1, slashCurve1, slashLookAtCurve1, timingProfile1, slashMirrorMode, trailPattern);
            // Resets the crack scale so that growth from the previous spike does not carry over.
            _startScale = startScale;
        }
        /// <summary>
        /// Turns off multihit on the regular swing's attack component.
        /// </summary>
        public override void PostProcessAttackComponent(ref AttackComponent attackComponent)
        {
            attackComponent.multihit = false;
        }

        /// <summary>
        /// Only proc swings spawn the spike, shake the camera and play the sound.
        /// </summary>
        public override void AttackTrigger(AttackTrigger trigger, AttackTriggerData triggerData)
        {
            if (procChance == false)
            {
                return;
            }
            // Moves the start explosionForwardDistance ahead along the normalized direction, then
            // pins its height.
            Vector3 position = triggerData.attackPosition + triggerData.attackDirection.normalized * explosionForwardDistance;
            position.y = pinYPosition;
            SpawnCastingEntity(position, triggerData.attackDirection.normalized);
            _characterActor.ShakeSingle(shakeType);
            if (audioBundle != null)
            {
                _soundPlayer.PlayThrottledSFXSound(audioBundle);
            }
        }

        /// <summary>
        /// Launches one spike run from position along dir. CheckCollider must run first, because
        /// _maxDistance drives the travel time, the projectile range and maxCrackCount. The VFX
        /// entity and the casting entity receive the same ProjectileComponent, so they share start
        /// point, direction and speed. The method ends by resetting the crack counters and placing
        /// crack 0.
        /// </summary>
        private void SpawnCastingEntity(Vector3 position, Vector3 dir)
        {
            Vector3 position1 = position + dir * distanceForwardOffset;
            CheckCollider(position1, dir);
            // For example, _maxDistance 6, speedSpike 8 and lifeTimeOffset 0.2 give 0.95 s.
            float totalLifetime = (_maxDistance) / speedSpike + lifeTimeOffset;
            Entity en = em.Instantiate(spikeVFXEntity);
            em.SetComponentData(en, new Translation
            {
                Value = position1
            });
            // This same component is also written to the casting instance further down.
            ProjectileComponent projectileComponent = new ProjectileComponent
            {
                projectileOrbitType = ProjectileOrbitType.None,
                lockMovement = false,
                impactType = ImpactType.None,
                direction = dir,
                speed = speedSpike,
                speedIncreaseOverTime = this.speedIncreaseOverTime,
                destroyManual = true,
                lockAtGroundLevel = false,
                changeCleanDistance = false,
                cleanDistance = 1000,
                t = 0,
                startPosition = position1,
                bounces = 0,
                maxDistance = _maxDistance,
            };
            em.SetComponentData(en, projectileComponent);

            castingAttackEntityInstance = em.Instantiate(castingAttackEntity);
            em.SetComponentData(castingAttackEntityInstance, new Translation
            {
                Value = position1
            });
            IWeaponStatProvider statProvider = weapon.WeaponStatProvider;
            InventoryWeaponData weaponData = weapon.WeaponData;
            InstancedItem instancedItem = weapon.InstancedItem;
            AttackComponent attackComponent = new AttackComponent
            {
                weapon = weaponData.ItemID,
                itemInstanceID = instancedItem.InstanceID,
                impactType = ImpactType.PropNonAlert,
                alwayPassthrough = true,
                passthroughCount = 0,
                manually = true,
            };
            // Damage comes from the secondary damage stat, not the primary one.
            attackComponent.damage = statProvider.GetWeaponSecondDamage(weaponData, instancedItem.Rarity, instancedItem);
            attackComponent.force = statProvider.GetWeaponKnockback(weaponData, instancedItem.Rarity);
            attackComponent.forceOrigin = weapon.Origin;
            attackComponent.critChance = statProvider.GetWeaponCritChance(weaponData, instancedItem.Rarity, instancedItem);
            attackComponent.critModifier = statProvider.GetWeaponCritModifier(weaponData, instancedItem.Rarity, instancedItem);
            attackComponent.multihit = false;
            // The shared behavior postprocessing runs after the stat fields are filled, so it sees
            // their values.
            PostprocessBehaviorAttackComponent(ref attackComponent);
            em.SetComponentData(castingAttackEntityInstance, attackComponent);
            em.SetComponentData(castingAttackEntityInstance, new LifeTimeComponent
            {
                totalLifetime = totalLifetime,
                lifetime = totalLifetime,
                forceClean = true
            });
            em.SetComponentData(castingAttackEntityInstance, projectileComponent);
            // Initial collider size: with startScale 1 and scalePrecent 0.1 this is 1 + 0.1 = 1.1,
            // the same scale that crack 0 receives.
            _boxColliderDynamic.UpdateColliderEntity(em, castingAttackEntityInstance, _startScale + startScale * scalePrecent);
            // For example, _maxDistance 6 and distanceCrack 2 give 3 - 1 = 2 more cracks.
            maxCrackCount = Mathf.RoundToInt(_maxDistance / distanceCrack) - 1;
            currentCrackCount = 0;
            Vector3 posCrack = position1;
            // Cracks use their own height, separate from the spike's height.
            posCrack.y = pinPosYCrack;
            nextTimeSpawnCrack = distanceCrack / speedSpike;
            // Starts the timed phase of Update; the first timed crack comes one spacing interval
            // later.
            manualSpawnCrackTime = totalLifetime;
            //Spawn defaul 
            originPosition = posCrack;
            originDirection = dir;
            SpawnGroundCrack(0);

        }
        /// <summary>
        /// Places crack number order on the spike line: one unit past the origin plus order
        /// spacings, so order 2 with spacing 2 sits 5 units out. Each call compounds the shared
        /// scale, so cracks grow in spawn order. While the spike timer is still running, the
        /// casting collider is resized to the newest crack's scale.
        /// </summary>
        private void SpawnGroundCrack(int order)
        {
            GetRandomCrack(out Entity groundType, out EntityPropID propID);
            Entity en = em.Instantiate(groundType);
            Vector3 position = originPosition + originDirection * (distanceCrack * order) + originDirection * 1f;

            _startScale += _startScale * scalePrecent;
            float scale = _startScale;
            // Larger cracks sink slightly: a scale of 1.21 puts the crack 0.021 below
            // pinPosYCrack.
            float heightLGE = pinPosYCrack + -1f * (_startScale - 1) * 0.1f;
            position.y = heightLGE;
            Color v2 = GetColorTexture(false);
            float4 crackColor = new float4(v2.r, v2.g, v2.b, v2.a);
            em.SetComponentData(en, new AlbedoColorComponent()
            {
                Value = crackColor
            });
            em.SetComponentData(en, new Translation()
            {
                Value = position
            });
            // Faces the crack along the spike direction, then turns it 180 degrees about Y.
            Quaternion quaternion = (Quaternion.LookRotation(originDirection, Vector3.up) * Quaternion.Euler(0, 180, 0));
            em.SetComponentData(en, new Rotation()
            {
                Value = quaternion
            });
            em.SetComponentData(en, new NonUniformScale()
            {
                Value = scale
            });
            // Both values shrink by the spawn delay of this order, which is order × distanceCrack
            // / speedSpike. Example: crackLifeTime 2, _maxDistance 6, speedSpike 8, offset 0.2,
            // spacing 2 and order 1 give a lifetime of 2 + 0.75 + 0.2 - 0.25 = 2.7 and a
            // totalLifetime of 1.75.
            em.SetComponentData(en, new LifeTimeComponent
            {
                lifetime = crackLifeTime + (_maxDistance) / speedSpike + lifeTimeOffset - distanceCrack / speedSpike * order,
                totalLifetime = (crackLifeTime) - distanceCrack / speedSpike * order,
                birthPropID = propID,
                birthAtDead = true,
                forceClean = true,
                scale = scale,
                color = crackColor,
                changeColor = true,
            });
            // The casting instance may no longer exist when a crack spawns; resizing is skipped in
            // that case.
            if (em.Exists(castingAttackEntityInstance) == false)
            {
                return;
            }
            // Catch-up cracks spawned after the timer has expired leave the collider unchanged.
            if (manualSpawnCrackTime > 0)
            {
                _boxColliderDynamic.UpdateColliderEntity(em, castingAttackEntityInstance, scale);
            }
        }
        /// <summary>
        /// Picks a crack prototype uniformly over the list length. The integer Random.Range
        /// excludes its upper bound, so a list of 3 yields 0 to 2; any other value falls back to
        /// the first crack with CrackSmallScale.
        /// </summary>
        private void GetRandomCrack(out Entity en, out EntityPropID propID)
        {
            int value = Random.Range(0, listPrefabs.Count);
            switch (value)
            {
                case 0:
                    en = groundCrackEntity;
                    propID = EntityPropID.CrackSmallScale;
                    return;
                case 1:
                    en = groundCrack01Entity;
                    propID = EntityPropID.BossCrack01;
                    return;
                case 2:
                    en = groundCrack02Entity;
                    propID = EntityPropID.BossCrack02;
                    return;
            }
            en = groundCrackEntity;
            propID = EntityPropID.CrackSmallScale;
            return;
        }
        /// <summary>
        /// Shortens the spike so that it stays inside the level. It probes the point maxDistance
        /// ahead at height 0.1 and steps it back by one dir length per iteration while it lies
        /// outside the layout. The first inside point sets _maxDistance; if no probe lands inside,
        /// the full maxDistance is kept. Example with a unit dir: maxDistance 10 and an edge 6.5
        /// ahead tests 10, 9, 8 and 7, then 6, which gives 6.
        /// </summary>
        private void CheckCollider(Vector3 position, Vector3 dir)
        {
            //Check out level layout
            Vector3 orginRaySpike = position;
            orginRaySpike.y = 0.1f;
            Vector3 CornerPoint = orginRaySpike + dir * maxDistance;
            for (int i = 0; i < maxDistance; i++)
            {
                if (_levelLayoutProvider.IsWithinLevelLayout(CornerPoint) == false)
                {
                    CornerPoint -= dir;
                }
                else
                {
                    _maxDistance = Vector3.Distance(orginRaySpike, CornerPoint);
                    return;
                }

            }
            _maxDistance = maxDistance;
        }
        /// <summary>
        /// The only caller passes false, so cracks take colorBase.
        /// </summary>
        private Color GetColorTexture(bool useMapColor)
        {
            if (useMapColor)
            {
                return new Color();
            }
            return colorBase;
        }
    }
}
