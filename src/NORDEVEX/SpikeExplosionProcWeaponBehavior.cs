/*
 * On a proc hit, plays an impact effect and a sound at the hit point, then fires spike projectiles
 * outward from it. The spike count comes from the weapon's SecondaryNum stat plus a matching
 * power-up. Headings are spread over maxArc with randomised spacing, or are fully random when
 * randomCompletely is set. Each spike starts from the prefab's projectile data, then gets its own
 * position, heading, speed, damage and scale. Setup must run before any proc so that the prefab is
 * converted and the EntityManager is cached.
 */
using System;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using UnityEngine;
using VContainer;
using Random = UnityEngine.Random;

namespace NORDEVEX
{
    public sealed class SpikeExplosionProcWeaponBehavior : MeleeWeaponBehavior
    {
        [SerializeField] private bool isDebug;
        [SerializeField] private AudioBundle impactTriggerSound;
        [SerializeField] private ImpactType impactType;
        
        /// <summary>
        /// The height every spike is launched from and aimed at, whatever the hit point's height.
        /// </summary>
        [SerializeField] private float pinYPosition = 1.5f;
        [SerializeField] private float timeStartSpawnSpike = 0.1f;
        [SerializeField] private float projectilePosOffset = 0.1f;
        [SerializeField] private float projectileSpeed = 5;
        [SerializeField] private float projectileScale = 1;
        [SerializeField] private ImpactType projectileImpactType;
        [SerializeField] private GameObject projectileEntityPrefab;
        /// <summary>
        /// Base pierce count; the character's pierce stat is added on top.
        /// </summary>
        [SerializeField] private int passthroughCount = 1;
        [SerializeField] private bool isAlwaysPassthrough;
        [SerializeField] private float cleanDistance = 10;
        /// <summary>
        /// When set, spikes are removed by distance; cleanDistance also sets the aim point in
        /// either case.
        /// </summary>
        [SerializeField] private bool hasCleanDistance;
        /// <summary>
        /// The total angle the spikes are spread across.
        /// </summary>
        [SerializeField] [Range(0f, 360f)] private float maxArc = 360f;
        /// <summary>
        /// The smallest gap allowed between neighbouring spikes, as a fraction of the even spacing.
        /// </summary>
        [SerializeField] [Range(0, 1)] private float spikeMinKeepDistanceRatio = 0.5f;
        /// <summary>
        /// When set, the spread is ignored and each spike gets its own random heading.
        /// </summary>
        [SerializeField] private bool randomCompletely;

        [Inject] private IEntityPropProvider _entityPropProvider;
        [Inject] protected ISoundPlayer _soundPlayer;
        [Inject] private IImpactSpawner _impactSpawner;

        private Entity attackEntity;
        private EntityManager entityManager;

        public override void Setup(ItemPlayerBase weaponPlayer)
        {
            base.Setup(weaponPlayer);

            attackEntity = _entityPropProvider.ConvertEntity(projectileEntityPrefab);
            entityManager = World.DefaultGameObjectInjectionWorld.EntityManager;
        }

        public override void ProcOnHit(ProcPoint procPoint)
        {
            //  Play VFX
            _impactSpawner.SpawnImpacts(new ImpactPoint { impactType = impactType, location = procPoint.position });
            Vector3 position = procPoint.position;

            if (impactTriggerSound)
            {
                _soundPlayer.PlayThrottledSFXSound(impactTriggerSound);
            }

            SpawnSpike(procPoint);
        }

        private void SpawnSpike(ProcPoint procPoint)
        {
            // Reads SecondaryNum for this rarity and truncates it to an int. With no stat the
            // count is 0, so no spikes fire unless a power-up adds some.
            int proccAmount = (int)(InventoryItemData.GetKeyedTieredValue(
                weapon.WeaponData.secondaryStats,
                weapon.InstancedItem.Rarity,
                ItemStatID.SecondaryNum, out float weaponSecondaryNumValue
            )
                ? weaponSecondaryNumValue
                : 0);

            // Apply Power up if has
            if (weapon.InstancedItem.PowerUps != null)
            {
                // Only the first power-up for SecondaryNum counts, and its value is rounded before
                // it is added.
                int itemPowerIndex = weapon.InstancedItem.PowerUps.FindIndex(itemPowerUp => itemPowerUp.itemStatID == ItemStatID.SecondaryNum);
                if (itemPowerIndex != -1)
                {
                    proccAmount += Mathf.RoundToInt(weapon.InstancedItem.PowerUps[itemPowerIndex].value);
                }
            }
            if (proccAmount > 0)
            {
                if (isDebug) Debug.LogError($"Flail's Spike proc amount: {proccAmount}");

                // Even spacing: an arc of 360 over 4 spikes gives 120 between consecutive spikes,
                // while a single spike uses the whole arc.
                float anglePerSpike = maxArc / (proccAmount > 1 ? proccAmount - 1 : 1); /// To avoid dividing by zero
                // With a ratio of 0.5 and a spacing of 120, no gap is smaller than 60.
                float spikeMinKeepDistance = anglePerSpike * spikeMinKeepDistanceRatio;

                // State threaded through CalculateSpikeDirection across the loop: the number of
                // spikes placed, the running heading and the spacing carried over.
                int count = 0;
                float amoutAngle = 0;
                float angleOffset = 0;

                for (int i = 0; i < proccAmount; i++)
                {
                    float3 direction = CalculateSpikeDirection(spikeMinKeepDistance, anglePerSpike, ref count, ref amoutAngle, ref angleOffset);
                    Entity projectileEntity = entityManager.Instantiate(attackEntity);

                    IWeaponStatProvider statProvider = weapon.WeaponStatProvider;
                    InventoryWeaponData weaponData = weapon.WeaponData;
                    InstancedItem instancedItem = weapon.InstancedItem;

                    // Starts slightly out from the hit along the heading, at pinYPosition.
                    float3 startPosition = procPoint.position + direction * projectilePosOffset;
                    startPosition.y = pinYPosition;
                    entityManager.SetComponentData(projectileEntity, new Translation
                    {
                        Value = startPosition
                    });
                    // Uses the secondary damage stat with no knockback; enProc is copied from the
                    // proc point and hasProc stays off.
                    AttackComponent projectileAttack = new AttackComponent
                    {
                        weapon = weaponData.ItemID,
                        itemInstanceID = instancedItem.InstanceID,
                        impactType = projectileImpactType,
                        alwayPassthrough = isAlwaysPassthrough,
                        passthroughCount = passthroughCount + Mathf.RoundToInt(statProvider.CharacterStat.pierce),
                        damage = statProvider.GetWeaponSecondDamage(weaponData, instancedItem.Rarity, instancedItem),
                        force = 0,
                        forceOrigin = startPosition.toPinnedY(),
                        critChance = statProvider.GetWeaponCritChance(weaponData, instancedItem.Rarity, instancedItem),
                        critModifier = statProvider.GetWeaponCritModifier(weaponData, instancedItem.Rarity, instancedItem),
                        multihit = false,
                        hasProc = false,
                        enProc = procPoint.enProc,
                        useDiscardAtk = true,
                        forceCleanDislocating = true,
                        cleanByDislocating = true,
                        manually = false

                    };
                    PostprocessBehaviorAttackComponent(ref projectileAttack);
                    entityManager.SetComponentData(projectileEntity, projectileAttack);

                    // The aim point is cleanDistance out along the heading, at the launch height.
                    float3 targetPosition = procPoint.position + direction * cleanDistance;
                    targetPosition.y = pinYPosition;
                    Quaternion directionFace = Quaternion.LookRotation(direction);
                    entityManager.SetComponentData(projectileEntity, new Rotation
                    {
                        Value = directionFace
                    });
                    // Starts from the prefab's own projectile data when it has some, so fields not
                    // overwritten below keep their prefab values.
                    ProjectileComponent projectile = new ProjectileComponent();
                    if (entityManager.HasComponent<ProjectileComponent>(projectileEntity))
                    {
                        projectile = entityManager.GetComponentData<ProjectileComponent>(projectileEntity);
                    }

                    projectile.startPosition = startPosition;
                    projectile.targetPosition = targetPosition;
                    projectile.direction = direction;
                    projectile.speed = projectileSpeed;
                    projectile.impactType = projectileImpactType;
                    projectile.particleKeepTrail = ProjectileParticleKeepTrail.KeepTrailOptimized_2;

                    if (hasCleanDistance)
                    {
                        projectile.changeCleanDistance = true;
                        projectile.startPosition = startPosition;
                        projectile.cleanDistance = cleanDistance;
                        projectile.cleanMode = ProjectileCleanMode.Distance;
                    }
                    entityManager.SetComponentData(projectileEntity, projectile);

                    // Sets the uniform scale whether or not the prefab already carries a
                    // CompositeScale.
                    if (entityManager.HasComponent<CompositeScale>(projectileEntity))
                    {
                        entityManager.SetComponentData(projectileEntity, new CompositeScale()
                        {
                            Value = float4x4.Scale(projectileScale)
                        });
                    }
                    else  
                    {
                        entityManager.AddComponentData(projectileEntity, new CompositeScale()
                        {
                            Value = float4x4.Scale(projectileScale)
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Returns a unit heading on the horizontal plane by rotating forward about Y. The first
        /// spike takes the random base angle. Each later spike advances the running angle by a
        /// random step between minAngleBw2Spike and anglePerSpike plus the carried offset. The
        /// difference from anglePerSpike is then carried into the next step. Example: with a
        /// spacing of 120 and a minimum of 60, a step of 90 carries 30, so the next step can reach
        /// 150.
        /// </summary>
        private float3 CalculateSpikeDirection(float minAngleBw2Spike, float anglePerSpike, ref int count, ref float totalAngle, ref float angleOffset)
        {
            // Rolled on every call; it is the heading in fully random mode and for the first
            // spike.
            float baseAngle = Random.Range(0f, 360f);
            float3 resultDirFwd = math.mul(quaternion.Euler(0, math.radians(baseAngle), 0), math.forward());

            if (!randomCompletely)
            {
                if (count != 0)
                {
                    float randomMin = Random.Range(minAngleBw2Spike, (anglePerSpike + angleOffset));
                    angleOffset = anglePerSpike - randomMin;
                    totalAngle += randomMin;
                    resultDirFwd = math.mul(quaternion.Euler(0, math.radians(totalAngle), 0), math.forward());
                }
                else
                {
                    totalAngle = baseAngle;
                }
            }
            count++;
            return resultDirFwd;
        }
    }
}
