/*
 * Each attack trigger spawns a pooled explosion effect and a short-lived ECS damage entity ahead
 * of the attack, at a fixed height. It also shakes the character and may play a throttled sound.
 * Setup converts the casting prefab into a template entity once. Every trigger clones that
 * template and fills Translation, Rotation, an AttackComponent built from the weapon's stats, and
 * a 0.25 s lifetime. The effect's main particle duration is measured on the first trigger and
 * reused to schedule its return to the pool.
 */
using Unity.Entities;
using UnityEngine;
using VContainer;

namespace NORDEVEX
{
    public class ExplosionTriggerWeaponBehavior : MeleeWeaponBehavior
    {
        [SerializeField] private ShakeType shakeType = ShakeType.Normal;
        [SerializeField] private float explosionForwardDistance = 0.5f;
        [SerializeField] private AudioBundle audioBundle;

        [SerializeField] private GameObject explosionPrefab;

        [SerializeField] private GameObject castingEntityPrefab;

        [SerializeField] private float pinYPosition;

        /// <summary>
        /// Template entity converted in Setup; each trigger instantiates a copy of it.
        /// </summary>
        private Entity attackEntity;

        [VContainer.Inject] private IEntityPropProvider _entityPropProvider;
        [VContainer.Inject] private ICharacterActor _characterActor;

        [VContainer.Inject] protected ISoundPlayer _soundPlayer;

        /// <summary>
        /// Caches the particle duration so it is measured only once.
        /// </summary>
        private bool _extracted = false;
        private float _extractedDuration = 0f;

        public override void Setup(ItemPlayerBase weaponPlayer)
        {
            base.Setup(weaponPlayer);
            attackEntity = _entityPropProvider.ConvertEntity(castingEntityPrefab);
        }

        //Note: aways single trigger
        public override void PostProcessAttackComponent(ref AttackComponent attackComponent)
        {
            attackComponent.multihit = false;
        }

        public override void AttackTrigger(AttackTrigger trigger, AttackTriggerData triggerData)
        {
            // Example: attackPosition origin, direction (0,0,2), distance 0.5 give (0,0,0.5).
            // Afterwards y is replaced by pinYPosition.
            Vector3 position = triggerData.attackPosition +
                               triggerData.attackDirection.normalized *
                               this.explosionForwardDistance;
            var rotation = Quaternion.LookRotation(triggerData.attackDirection);

            // Retrieved at the unpinned position with identity rotation, then repositioned and
            // rotated just below.
            GameObject effInst = PoolManager.GetPool(this.explosionPrefab).
                RetrieveObject(position, Quaternion.identity);

            position.y = this.pinYPosition;

            effInst.transform.position = position;
            effInst.transform.rotation = rotation;


            // Returned to the pool after the main particle duration, which was measured once.
            DelayedPoolManager.Instance.AddToPoolLater(effInst, ExtractDuration(effInst));


            //acctive entity
            SpawnCastingEntity(position, rotation);

            //sheck
            _characterActor.ShakeSingle(this.shakeType);

            if (audioBundle != null)
            {
                _soundPlayer.PlayThrottledSFXSound(audioBundle);
            }
        }

        float ExtractDuration(GameObject expObj)
        {
            // Measured from the first instance only and reused for every later trigger.
            if (!_extracted)
            {
                _extractedDuration = RGUtility.GetMainParticleDuration(expObj);
                _extracted = true;
            }

            return _extractedDuration;
        }

        void SpawnCastingEntity(Vector3 position, Quaternion rot)
        {
            EntityManager entityManager = World.DefaultGameObjectInjectionWorld.EntityManager;

            var entity = entityManager.Instantiate(attackEntity);
            entityManager.SetComponentData(entity, new Unity.Transforms.Translation()
            {
                Value = position
            });

            entityManager.SetComponentData(entity, new Unity.Transforms.Rotation()
            {
                Value = rot
            });


            var weaponStatProvider = weapon.WeaponStatProvider;
            var weaponData = (InventoryWeaponData) weapon.WeaponData;
            var instancedItem = weapon.InstancedItem;
            // Passthrough is forced on with a count of 0. Multihit is off here as in
            // PostProcessAttackComponent.
            AttackComponent attackComponent = new AttackComponent
            {
                weapon = weaponData.ItemID,
                itemInstanceID = instancedItem.InstanceID,
                impactType = ImpactType.Slash,
                alwayPassthrough = true,

                passthroughCount = 0,
                manually = true
            };


            attackComponent.damage = weaponStatProvider.GetWeaponDamage(weaponData,
                instancedItem.Rarity, instancedItem);
            attackComponent.force = weaponStatProvider.GetWeaponKnockback(weaponData,
                instancedItem.Rarity);
            attackComponent.forceOrigin = weapon.Origin;


            attackComponent.critChance = weaponStatProvider.GetWeaponCritChance(weaponData,
                instancedItem.Rarity, instancedItem);
            attackComponent.critModifier = weaponStatProvider.GetWeaponCritModifier(weaponData,
                instancedItem.Rarity, instancedItem);
            attackComponent.multihit = false;


            // Behavior post-processing runs after the base stats are filled, so its edits land in
            // the component written to the entity.
            this.PostprocessBehaviorAttackComponent(ref attackComponent);

            entityManager.SetComponentData(entity, attackComponent);

            // The damage entity lives 0.25 s and keepAlive is off.
            entityManager.SetComponentData(entity,
                new LifeTimeComponent() {lifetime = 0.25f, totalLifetime = 0.25f, keepAlive = false});
        }
    }
}
