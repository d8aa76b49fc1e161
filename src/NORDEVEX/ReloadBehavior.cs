/*
 * Fires a special final shot once every reloadPerShots attacks, then blocks activation for a
 * reload delay. Setup converts both projectile prefabs into ECS entities, reads the crit bonus
 * from the weapon's tiered stats and subscribes to the weapon's end-of-action event.
 * HandleOnEndAction uses the attack count to raise the controller's LastAttack flag one shot early
 * and to start ReloadRoutine, which clears that flag after the delay. CustomProjectileEntity picks
 * the entity for each shot and stores isLastAttack and atkID, which the PostProcess methods then
 * read.
 */
using UnityEngine;
using Unity.Entities;
using System.Collections;
using VContainer;

namespace NORDEVEX
{
    public class ReloadBehavior : RangedWeaponBehavior
    {
        /// <summary>
        /// Length of one reload cycle in attacks. The final attack of each cycle is the bonus shot.
        /// </summary>
        [SerializeField] private int reloadPerShots = 6;

        [SerializeField] private string reloadTriggerName = "Reload";
        [SerializeField] private AudioBundle reloadSFXBundle;
        [SerializeField] private AudioBundle lasAtkSFXBundle;
        [SerializeField] private float sfxThrottleInterval = 0.5f;

        public ImpactType lastProjectileImpactType = ImpactType.PierceOnly;
        [SerializeField] private int lastShotPierceBonus = 2;
        [SerializeField] private float lastShotRangeBonus = 2f;
        [SerializeField][Range(0f,1f)] private float percentCritDamage = 1f;

        [SerializeField] private GameObject nornalAtkEntityPrefab;
        [SerializeField] private GameObject lastAtkEntityPrefab;
        [Inject] private IWeaponStatProvider _statProvider;
        [Inject] private ISoundPlayer _soundPlayer;
        [Inject] protected IEntityPropProvider _entityPropProvider;
        private bool _isReload = false;

        private Entity normalAtkEntity;
        private Entity lastAtkEntity;
        private EntityManager entityManager;

        private CrossvolverController _rangedWeaponController;

        //Util
        private bool isLastAttack = false;    
        /// <summary>
        /// Identifier copied onto each attack component: 2 for the final shot, 1 otherwise, unless
        /// a proc supplies its own.
        /// </summary>
        private int atkID;

        public override void Setup(StandardRangedWeapon aRangedWeapon)
        {
            base.Setup(aRangedWeapon);
            normalAtkEntity = _entityPropProvider.ConvertEntity(nornalAtkEntityPrefab);
            lastAtkEntity = _entityPropProvider.ConvertEntity(lastAtkEntityPrefab);
            _rangedWeaponController = aRangedWeapon.RangedWeaponController as CrossvolverController;
            entityManager = World.DefaultGameObjectInjectionWorld.EntityManager;
            aRangedWeapon.OnEndAction += HandleOnEndAction;
            // This replaces the inspector value of percentCritDamage. If the weapon has no
            // armor-penetration stat for its rarity, the bonus falls back to 1.
            percentCritDamage = InventoryItemData.GetKeyedTieredValue(rangedWeapon.WeaponData.secondaryStats, rangedWeapon.InstancedItem.Rarity, ItemStatID.WEAPON_ATTRIB_ARMOR_PENETRATION, out float value) ? value : 1f;
        }

        private void HandleOnEndAction()
        {
            // With reloadPerShots 6, an AttackCount of 5 gives (5+1)%6 == 0, so the next
            // projectile is marked as the last attack.
            if (!rangedWeapon.IsShutdown && rangedWeapon.AttackCount > 0 && (rangedWeapon.AttackCount + 1) % reloadPerShots == 0)
            {
                _rangedWeaponController.LastAttack = true;
            }
            // At AttackCount 6 (and 12, 18, and so on), the reload starts. The AttackCount > 0
            // check keeps a count of zero from triggering a reload.
            if (!rangedWeapon.IsShutdown && rangedWeapon.AttackCount > 0 && rangedWeapon.AttackCount % reloadPerShots == 0)
            {
                float secondarySpeed = _statProvider.GetWeaponAttackSecondarySpeed(rangedWeapon.WeaponData, rangedWeapon.InstancedItem.Rarity, rangedWeapon.InstancedItem);
                StartCoroutine(ReloadRoutine(secondarySpeed));
            }
        }
        
        private IEnumerator ReloadRoutine(float delay)
        {
            _isReload = true;
            _rangedWeaponController.Animator.SetTrigger(reloadTriggerName);
            if (reloadSFXBundle != null)
            {
                _soundPlayer.PlayThrottledSFXSound(reloadSFXBundle,sfxThrottleInterval);
            }
            
            // LastAttack stays true for the whole delay and is cleared only after it ends.
            // CanActivate refuses activation while _isReload is set.
            yield return new WaitForSeconds(delay);
            _isReload = false;
            _rangedWeaponController.LastAttack = false;
        }

        public override bool CanActivate()
        {
            if (_isReload)
            {
                return false;
            }
            return true;
        }

        public override void PostProcessAttackComponent(ref AttackComponent attackComponent)
        {
            // Upgrades only the final shot: a guaranteed crit, extra crit damage, forced
            // passthrough with extra pierce, and the configured impact type.
            if(isLastAttack)
            {
                attackComponent.critChance = 1f;
                attackComponent.critModifier += percentCritDamage;
                attackComponent.alwayPassthrough = true;
                attackComponent.passthroughCount += lastShotPierceBonus;
                attackComponent.impactType = lastProjectileImpactType;
            }
            // The id is written for every shot, using whatever CustomProjectileEntity last stored.
            attackComponent.id = atkID;
        }

        public override void PostProcessProjectileComponent(ref ProjectileComponent projectileComponent)
        {
            if(isLastAttack)
            {
                // Extends how far the final projectile travels before it is cleaned up.
                projectileComponent.cleanDistance += lastShotRangeBonus;
            }
        }

        public override Entity CustomProjectileEntity(bool procBonus, int atkID)
        {
            if(procBonus)
            {
                this.atkID = atkID;
                // For proc shots, the caller's atkID decides: id 2 means the last-attack
                // projectile.
                isLastAttack = (atkID == 2) ? true : false;
            }
            else
            {
                // For normal shots, the controller flag set by HandleOnEndAction decides, and
                // atkID is derived from it.
                isLastAttack = _rangedWeaponController.LastAttack;
                if (isLastAttack)
                {
                    this.atkID = 2;
                }
                else
                {
                    this.atkID = 1;
                }
            }

            Entity projectileEntity;
            if (isLastAttack)
            {
                projectileEntity = entityManager.Instantiate(lastAtkEntity);
                if (lasAtkSFXBundle != null)
                {
                    _soundPlayer.PlayThrottledSFXSound(lasAtkSFXBundle);                    
                }
            }
            else
            {
                projectileEntity = entityManager.Instantiate(normalAtkEntity);
            }
            return projectileEntity;
        }
    }
}
