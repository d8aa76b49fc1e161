/*
 * Fires a projectile entity alongside a melee swing when the configured trigger pattern allows it.
 * AttackTrigger decides once per attack, either on every triggerEveryHit-th attack or by a random
 * roll. SpawnProjectile then instantiates the prefab converted in Setup and fills its attack data
 * from the weapon's stats. It places the projectile at the swing's position and rotation, heading
 * along the swing's direction.
 */
using Unity.Entities;
using Unity.Transforms;
using UnityEngine;
using VContainer;

namespace NORDEVEX
{
    public class ProjectileTriggerWeaponBehavior : MeleeWeaponBehavior
    {
        [Header("Trigger")]
        [SerializeField] private TriggerPattern triggerPattern;
        /// <summary>
        /// Divisor for the Chronological pattern: it fires whenever weapon.AttackCount is a
        /// multiple of this value, so 3 fires at counts 3, 6, 9 and so on.
        /// </summary>
        [SerializeField] private int triggerEveryHit = 1;
        /// <summary>
        /// Fallback chance for the Chance pattern, used only when the weapon has no
        /// individual-hit-chance stat.
        /// </summary>
        [SerializeField] private float triggerChance = 1f;

        [Header("Projectile")]
        [SerializeField] private GameObject projectileEntityPrefab;
        [SerializeField] private float projectileSpeed;
        [SerializeField] private ImpactType projectileImpactType;
        [SerializeField] private bool hasCleanDistance;
        [SerializeField] private float cleanDistance = 6f;

        [Inject] private IEntityPropProvider _entityPropProvider;

        private Entity attackEntity;

        public override void Setup(ItemPlayerBase weaponPlayer)
        {
            base.Setup(weaponPlayer);
            attackEntity = _entityPropProvider.ConvertEntity(projectileEntityPrefab);
        }

        public override void AttackTrigger(AttackTrigger trigger, AttackTriggerData triggerData)
        {
            var allowTrigger = false;
            // Patterns other than these two leave allowTrigger false, so nothing is fired.
            switch (triggerPattern)
            {
                case TriggerPattern.Chronological:
                    if ((weapon.AttackCount % triggerEveryHit) == 0)
                    {
                        allowTrigger = true;
                    }
                    break;
                case TriggerPattern.Chance:
                    // The item stat, when present, replaces triggerChance; a roll of 0.4 against a
                    // chance of 0.5 fires.
                    var chance = InventoryItemData.GetKeyedTieredValue(weapon.WeaponData.secondaryStats, weapon.InstancedItem.Rarity, ItemStatID.IndividualHitChance, out var value0) ? value0 : triggerChance;
                    if (Random.Range(0f, 1f) < chance)
                    {
                        allowTrigger = true;
                    }
                    break;
            }

            if (allowTrigger)
            {
                SpawnProjectile(triggerData);
            }
        }

        private void SpawnProjectile(AttackTriggerData triggerData)
        {
            var em = World.DefaultGameObjectInjectionWorld.EntityManager;
            var projectileEntity = em.Instantiate(attackEntity);

            var weaponStatProvider = weapon.WeaponStatProvider;
            var weaponData = weapon.WeaponData;
            var item = weapon.InstancedItem;

            var attackComponent = new AttackComponent
            {
                weapon = weaponData.ItemID,
                itemInstanceID = item.InstanceID,
                impactType = ImpactType.None,
                alwayPassthrough = true,
                passthroughCount = 0,
                manually = false
            };

            // The projectile always uses the secondary damage stat, not the primary one.
            attackComponent.damage = weaponStatProvider.GetWeaponSecondDamage(weaponData, item.Rarity, item);
            attackComponent.force = weaponStatProvider.GetWeaponKnockback(weaponData, item.Rarity);
            attackComponent.forceOrigin = weapon.Origin;
            attackComponent.critChance = weaponStatProvider.GetWeaponCritChance(weaponData, item.Rarity, item);
            attackComponent.critModifier = weaponStatProvider.GetWeaponCritModifier(weaponData, item.Rarity, item);
            attackComponent.multihit = false;
            PostprocessBehaviorAttackComponent(ref attackComponent);

            em.SetComponentData(projectileEntity, attackComponent);
            em.SetComponentData(projectileEntity, new Translation { Value = triggerData.attackPosition });
            em.SetComponentData(projectileEntity, new Rotation { Value = triggerData.slashRotation });

            // Only direction, speed and impact type are set here; the other projectile fields keep
            // their defaults unless the clean-distance branch fills them.
            var projectile = new ProjectileComponent
            {
                direction = triggerData.attackDirection,
                speed = projectileSpeed,
                impactType = projectileImpactType
            };

            // Records the spawn point as startPosition so the distance-based cleanup is measured
            // from where the projectile was fired.
            if (hasCleanDistance)
            {
                projectile.changeCleanDistance = true;
                projectile.startPosition = triggerData.attackPosition;
                projectile.cleanDistance = cleanDistance;
                projectile.cleanMode = ProjectileCleanMode.Distance;
            }

            em.SetComponentData(projectileEntity, projectile);
        }
    }
}
