/*
 * Turns each OnShieldBlock call into a volley of ECS projectile entities fired from the character
 * toward the character stat provider's DamagePosition. Setup resolves the stat, actor, entity-prop
 * and weapon-stat services from the shared container and converts the projectile prefab into a
 * template entity once, so it must run before any block. Each projectile is cloned from that
 * template and gets a position, rotation and scale. It also gets an AttackComponent built from
 * weapon stats and pierce power-ups, and a ProjectileComponent holding two random curve points
 * from GetP2P3 and a clean distance. The weapon field everything reads from comes from the base
 * class.
 */
using NORDEVEX;
using DG.Tweening;
using MoreMountains.Feedbacks;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using UnityEngine;
using VContainer;

public class AntlerShieldBehavior : ShieldBaseBehavior
{
    /// <summary>
    /// Projectiles per block; zero or negative values still fire one.
    /// </summary>
    [SerializeField]
    private int projectileCount;
    [SerializeField]
    private ScatterShotConfiguration scatterShotConfiguration;
    [SerializeField]
    private GameObject protoProjectilePrefab;
    [SerializeField]
    private WeaponShot weaponShotType;

    /// <summary>
    /// Copied unchanged into every ProjectileComponent.
    /// </summary>
    [SerializeField]
    private float speedIncreaseOverTime;
    /// <summary>
    /// Height that both spawn and target points are flattened to before directions and curve points
    /// are computed.
    /// </summary>
    [SerializeField]
    private float attackYPosition = 1.5f;
    [SerializeField]
    private float protoSpeed = 1f;
    /// <summary>
    /// Added to the weapon range to form the projectile's clean distance.
    /// </summary>
    [SerializeField]
    private float bonusCleanDistance = 6f;
    
    private ICharacterStatProvider _characterStatProvider;
    private ICharacterActor _characterActor;
    private IEntityPropProvider _entityPropProvider;
    private IWeaponStatProvider _weaponStatProvider;
    /// <summary>
    /// Template entity converted once in Setup; each shot is an Instantiate clone of it.
    /// </summary>
    private Entity attackEntity;
    
    private EntityManager entityManager;

    public override void Setup(ItemPlayerBase weaponPlayer)
    {
        base.Setup(weaponPlayer);
        _characterStatProvider = CoreLifetimeScope.SharedContainer.Resolve<ICharacterStatProvider>();
        _characterActor = CoreLifetimeScope.SharedContainer.Resolve<ICharacterActor>();
        _entityPropProvider = CoreLifetimeScope.SharedContainer.Resolve<IEntityPropProvider>();
        _weaponStatProvider = CoreLifetimeScope.SharedContainer.Resolve<IWeaponStatProvider>();
        entityManager = World.DefaultGameObjectInjectionWorld.EntityManager;
        // Conversion happens once here, so SpawnProjectile only clones the result instead of
        // converting per shot.
        attackEntity = ConvertPrefab(protoProjectilePrefab);
    }
    
    public override void OnShieldBlock()
    {
        // Without a weapon nothing is fired, since both the attack and projectile data read weapon
        // stats.
        if (weapon == null)
        {
            return;
        }

        var damagedPosition = _characterStatProvider.DamagePosition;
        var spawnPosition = _characterActor.CharacterTransform.position;

        // Clamps to at least one shot, so 0 or -2 both fire a single projectile.
        var count = projectileCount > 0 ? projectileCount : 1;
        for (var i = 0; i < count; i++)
        {
            SpawnProjectile(spawnPosition, damagedPosition, i, count);
        }
    }
    private void SpawnProjectile(Vector3 spawnPosition, Vector3 targetPosition, 
        int projectileIdx, int projectileCount)
    {
        // targetPosition is a copy, so the caller's value is untouched; this flattened target is
        // what the attack data and curve points receive.
        targetPosition.y = attackYPosition;
        var direct = Vector3.Normalize(targetPosition.ToPinnedY() - spawnPosition.ToPinnedY());
        
        spawnPosition.y = attackYPosition;

        // With arcBasedOnAmount the arc grows with the volley, e.g. arcByAmount 10 and 3
        // projectiles give 30; otherwise the fixed arc is used.
        var arc = scatterShotConfiguration.arcBasedOnAmount ? scatterShotConfiguration.arcByAmount * projectileCount : scatterShotConfiguration.arc;

        if (scatterShotConfiguration.distributeEvenly)
        {
            // Index and count are handed to RGUtility.SpreadedDirectionInArc, which picks this
            // shot's direction within the arc.
            direct = RGUtility.SpreadedDirectionInArc(direct, arc, projectileIdx, projectileCount);
        }
        else
        {
            // Random mode: the first projectile keeps the aimed direction and every other one is
            // turned about the Y axis by a random angle in [-arc, arc] degrees.
            var randomArcRotation = Quaternion.Euler(0, UnityEngine.Random.Range(-arc, arc), 0);
            direct = projectileIdx == 0 ? direct : randomArcRotation * direct;
        }

        var attackProjectile = entityManager.Instantiate(attackEntity);
        // Starts the projectile ahead of the character along its direction by
        // projectileScaleForwardDistance.
        var spawnOffset = spawnPosition + (direct * weaponShotType.projectileScaleForwardDistance);
        entityManager.SetComponentData(attackProjectile, new Translation()
        {
            Value = spawnOffset
        });
        // Faces the flight direction, then applies the shot's fixed offset rotation on top.
        var projectileRotation = Quaternion.LookRotation(direct) * weaponShotType.projectileOffsetRotate;
        entityManager.SetComponentData(attackProjectile, new Rotation()
        {
            Value = projectileRotation
        });

        var attackComponent = CreateAttackComponent(targetPosition);
        
        // Curve points use the flattened spawn and target, so p1.y equals attackYPosition in every
        // branch of GetP2P3.
        var p2p3 = GetP2P3(weaponShotType.projectileCurveType, spawnPosition, targetPosition);

        // Both lockAtGround and orientAlongCurve end up true only for FollowCurveOrbit.
        var projectileComponent = CreateProjectileComponent(
            direct,
            spawnPosition, 
            p2p3,
            targetPosition,
            weaponShotType.projectileOffsetRotate,
            weaponShotType.projectileOrbitType,
            weaponShotType.projectileImpactType,
            weaponShotType.projectileOrbitType == ProjectileOrbitType.FollowCurveOrbit);
        
        entityManager.SetComponentData(attackProjectile, attackComponent);
        entityManager.SetComponentData(attackProjectile, projectileComponent);
        
        var projectileScale = weaponShotType.projectileScale;
        // SetComponentData throws when the component is absent, so both a prefab entity with and
        // without CompositeScale are handled.
        if (entityManager.HasComponent<CompositeScale>(attackProjectile))
        {
            entityManager.SetComponentData(attackProjectile, new CompositeScale
            {
                Value = float4x4.Scale(projectileScale)
            });
        }
        else
        {
            entityManager.AddComponentData(attackProjectile, new CompositeScale
            {
                Value = float4x4.Scale(projectileScale)
            });
        }
    }

    /// <summary>
    /// Sums every Pierce power-up value on the instanced item and floors once, e.g. 0.5 and 1.2
    /// give 1.7, floored to 1; no item or no power-ups give 0.
    /// </summary>
    public int PowerUpPierces
    {
        get
        {
            if (weapon.InstancedItem != null)
            {
                var extraPierces = 0f;
                if (weapon.InstancedItem.PowerUps.Count > 0)
                {
                    foreach (var powerUp in weapon.InstancedItem.PowerUps)
                    {
                        if (powerUp.itemStatID == ItemStatID.Pierce)
                        {
                            extraPierces += powerUp.value;
                        }
                    }
            
                    return Mathf.FloorToInt(extraPierces);
                }
            }
            return 0;
        }
    }  

    /// <summary>
    /// Builds the two middle path points between p1 (spawn) and p4 (target) by curve type; every
    /// branch draws random values, so shots from one block follow different paths.
    /// </summary>
    private (Vector3, Vector3) GetP2P3(
        WeaponShot.ProjectileCurveType curveType, 
        Vector3 p1, 
        Vector3 p4)
    {
        var tmp = p4 - p1;
        
        var disP1P4 = Vector3.Distance(p4, p1);

        var heading = Vector3.Normalize(tmp);
        
        if (curveType == WeaponShot.ProjectileCurveType.CurveTypeI)
        {
            // Integer Range excludes its maximum, so the tilt is -45 to 44 degrees; up is rotated
            // about the heading by it, p2 sits 2 to 3 units from p1 that way, and p3 is halfway
            // between p2 and the target.
            var randomAngle = UnityEngine.Random.Range(-45, 45);
            var distanceP2 = UnityEngine.Random.Range(2, 3f);
            var rotaionOffset = Quaternion.AngleAxis(randomAngle, heading) * Vector3.up;
            var p2 = p1 + rotaionOffset * distanceP2;
            var p3 = (p2 + p4) / 2;
            return (p2, p3);
        }
        else if (curveType == WeaponShot.ProjectileCurveType.CurveTypeII)
        {
            var angleOffset = UnityEngine.Random.Range(weaponShotType.angleOffset.x, weaponShotType.angleOffset.y);
            var angleAxis = UnityEngine.Random.Range(weaponShotType.angleAxis.x, weaponShotType.angleAxis.y);
            // The random distance is scaled by where angleOffset lies in its range: factor 1 at
            // angleOffset.x, rangeDistanceMapping at angleOffset.y, linear in between.
            var distanceP2 = UnityEngine.Random.Range(weaponShotType.distanceP2.x, weaponShotType.distanceP2.y) 
                             * math.remap(
                                 weaponShotType.angleOffset.x, 
                                 weaponShotType.angleOffset.y,
                                 1, 
                                 weaponShotType.rangeDistanceMapping, 
                                 angleOffset);
            var axis = Quaternion.AngleAxis(angleAxis, heading) * Vector3.up;
            var mul = 1f;
            // A positive offset slerps the tilted up axis toward -heading, a negative one toward
            // +heading; the magnitude over 90 is the slerp fraction, e.g. 45 goes halfway and 90
            // or more lands fully on the heading line.
            if (angleOffset < 0)
            {
                angleOffset *= -1;
                mul = -1f;
            }

            var slerpDir = Vector3.Slerp(axis, -heading * mul, Mathf.Clamp01(angleOffset / 90));

            var p2 = p1 + slerpDir * distanceP2;
            // p3 scales the sum of p2 and p4, so a factor of 0.5 puts it at their midpoint; its
            // height is then multiplied separately.
            var p3 = (p2 + p4) * weaponShotType.scaleP3Relative_P2_P4;
            p3.y *= weaponShotType.p3PosYMultiplier;
            return (p2, p3);
        }

        // Default curve: p2 and p3 sit 3/5 and 4/5 of the way to the target, e.g. 6 and 8 units on
        // a 10-unit flight. Their heights are jittered by up to 2/3 and 1/3 of p1.y, so with
        // attackYPosition 1.5 p2.y lies in [0.5, 2.5] and p3.y in [1, 2].
        var p2_ = p1 + (heading * disP1P4 * 3f / 5f);
        p2_.y = p1.y + UnityEngine.Random.Range(-p1.y * 2f / 3f, p1.y * 2f / 3f);

        var p3_ = p1 + (heading * disP1P4 * 4f / 5f);
        p3_.y = p1.y + UnityEngine.Random.Range(-p1.y * 1f / 3f, p1.y * 1f / 3f);

        return (p2_, p3_);
    }
    
    public AttackComponent CreateAttackComponent(
        Vector3 targetPosition)
    {
        // Pierce is 1 plus the rounded pierce stat plus power-up pierces, e.g. stat 1.6 rounds to
        // 2 and one whole Pierce power-up gives 1 + 2 + 1 = 4.
        int pierce = 1;
        pierce = pierce + (int) Mathf.Round(_weaponStatProvider.CharacterStat.pierce);
        pierce += PowerUpPierces;  
        // Crit chance, crit modifier and lifesteal are fixed at zero here; damage, knockback and
        // pierce damage reduction come from the weapon stat provider, and forceOrigin is the
        // flattened target.
        var attackComponent = new AttackComponent
        {
            weapon = weapon.InstancedItem.ItemData.ItemID,
            itemInstanceID = weapon.InstancedItem.InstanceID,
            damage = _weaponStatProvider.GetWeaponDamage(weapon.WeaponData, weapon.InstancedItem.Rarity, weapon.InstancedItem),
            force = _weaponStatProvider.GetWeaponKnockback(weapon.WeaponData, weapon.InstancedItem.Rarity),
            forceOrigin = targetPosition,
            impactType = weaponShotType.projectileImpactType,
            shakeType = ShakeType.ShakeCharacter,
            alwayPassthrough = weaponShotType.passthroughMode == WeaponShot.PassthroughMode.Always,
            passthroughCount = pierce,
            ratioDamagePassThrough = _weaponStatProvider.GetWeaponPierceDamageReduce(weapon.InstancedItem),
            critChance = 0,
            critModifier = 0,
            lifesteal = 0f,
            multihit = false,
            isHit = false,
            manually = false,
            chanceGiveItemOnHit = weapon.GetChanceGiveItemOnHit(),
            procData2 = weapon.GetAdditionProcData(),
            killTrack = weapon.KillTrack,
            extraLifeStealOnKill = weapon.GetExtraLifeStealEnemiesDead(),
            passthroughOnCrit = weaponShotType.passthroughMode == WeaponShot.PassthroughMode.OnCrit,
        };
        return attackComponent;
    }

    /// <summary>
    /// Virtual so a subclass can reshape the projectile data; cleanDistance is weapon range plus
    /// bonusCleanDistance, e.g. range 10 with the default 6 gives 16.
    /// </summary>
    public virtual ProjectileComponent CreateProjectileComponent(
        Vector3 direct,
        Vector3 spawnPosition,
        (Vector3, Vector3) points,
        Vector3 targetPosition,
        Quaternion projectileOffsetRotate,
        ProjectileOrbitType projectileOrbitType,
        ImpactType impactType,
        bool lockAtGround)
    {
        var projectileComponent = new ProjectileComponent
        {
            projectileOrbitType = projectileOrbitType,
            impactType = impactType,
            direction = direct,
            speed = protoSpeed,
            speedIncreaseOverTime = speedIncreaseOverTime,
            destroyManual = false,
            lockAtGroundLevel = lockAtGround,
            changeCleanDistance = true,
            cleanDistance = _weaponStatProvider.GetWeaponRange(weapon.WeaponData, weapon.InstancedItem.Rarity, weapon.InstancedItem) + bonusCleanDistance,
            t = 0f,
            startPosition = spawnPosition,
            p2 = points.Item1,
            p3 = points.Item2,
            targetPosition = targetPosition,
            offsetRotate = projectileOffsetRotate,
            orientAlongCurve = projectileOrbitType == ProjectileOrbitType.FollowCurveOrbit,
            bounces = 0
        };
        return projectileComponent;
    }
    // Shut down

    public override void ShutDown()
    {
        base.ShutDown();
    }
    
    private Entity ConvertPrefab(GameObject prefab)
    {
        // Delegates to the entity prop provider, which Setup resolves before calling this.
        return _entityPropProvider.ConvertManagedEntity(prefab);
    }

}
