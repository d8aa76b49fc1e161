using System;
using System.Collections.Generic;
using System.Linq;
using VContainer;
using UnityEngine;
using Unity.Mathematics;
using Unity.Entities;
using JetBrains.Annotations;
using Unity.Physics;
using Unity.Transforms;

namespace NORDEVEX
{
    /// <summary>
    /// Represents a weapon player for a shield item that provides an area of effect around the hero.
    /// </summary>
    public class ShieldAreaOfEffectPlayer : ItemPlayerBase
    {
        #region Serialized Fields
        /// <summary>
        /// The type of impact that the weapon will have.
        /// </summary>
        [SerializeField] ImpactType impactType;


        /// <summary>
        /// The prefab for the casting entity.
        /// </summary>
        [SerializeField] GameObject castingPrefab;

        /// <summary>
        /// The prefab for the area of effect (aoe).
        /// </summary>
        [SerializeField] GameObject aoePrefab;
        #endregion

        #region Injected Dependencies
        /// <summary>
        /// The provider for weapon player management.
        /// </summary>
        [Inject] protected IWeaponPlayerManager _weaponPlayerManager;

        /// <summary>
        /// The provider for entity properties.
        /// </summary>
        [Inject] protected IEntityPropProvider _entityPropProvider;

        /// <summary>
        /// The provider for the hero's position.
        /// </summary>
        [Inject] protected IHeroPositionProvider _heroPositionProvider;
        #endregion

        #region Private Fields
        /// <summary>
        /// The casting entity.
        /// </summary>
        protected Entity _castingEntity;

        /// <summary>
        /// The instance of the VFX GameObject.
        /// </summary>
        [CanBeNull] protected GameObject _vfxInstance;

        /// <summary>
        /// Local offset for the VFX position.
        /// </summary>
        [SerializeField]
        protected Vector3 vfxLocalOffset = new Vector3(0, 0.1f, 0);
        #endregion

        private List<StandardShieldPlayer> _shieldPlayers;
        private ParticleSystem _trailParticles;
        private bool _isParticleEnabled;

        // Name of the trail particle GameObject
        [SerializeField]
        private string trailParticleName = "TrailsSuckingIn_Yellow";

        // List to store the Transforms of indicator particles
        List<Transform> _indicatorParticleTransforms = new List<Transform>();

        // List to store the Transforms of indicator decals
        List<Transform> _indicatorDecalTransforms = new List<Transform>();

        [SerializeField]
        protected float bonusScalePerRange = 0.02f;

        // Scale factor for the vfxInstance calculated with respect to the range
        protected float _scaleFactor = 1f;

        protected ColliderCachetor _colliderCachetor = new ColliderCachetor();

        [SerializeField]
        protected float defaultColliderRadius = 4f;

        [SerializeField]
        private List<string> indicatorParticlesNames;

        [SerializeField]
        private List<string> indicatorDecalNames;

        protected override void Start()
        {
            base.Start();
            // Without a casting prefab the entity stays Entity.Null, and Activate would then
            // instantiate from it whenever damage is above zero.
            _castingEntity = castingPrefab == null
                ? Entity.Null
                : _entityPropProvider.ConvertEntity(castingPrefab);
            // The VFX is a separate scene object, not a child, so Update keeps moving it to the
            // hero and Shutdown destroys it.
            _vfxInstance = Instantiate(aoePrefab);
            _vfxInstance.transform.position = _heroPositionProvider.GetTargetPosition() + vfxLocalOffset;

            var trailParticle = _vfxInstance.transform.Find(trailParticleName);
            if (trailParticle != null)
            {
                _trailParticles = trailParticle.GetComponent<ParticleSystem>();
            }

            // Iterate and store the indicator particle Transforms
            foreach (var particleName in indicatorParticlesNames)
            {
                // Find searches only direct children of the VFX root; names that are not found are
                // skipped silently.
                var particle = _vfxInstance.transform.Find(particleName);
                if (particle != null)
                {
                    _indicatorParticleTransforms.Add(particle);
                }
            }

            // Iterate and store the indicator decal Transforms
            foreach (var decalName in indicatorDecalNames)
            {
                var decal = _vfxInstance.transform.Find(decalName);
                if (decal != null)
                {
                    _indicatorDecalTransforms.Add(decal);
                }
            }

            // Starts as enabled, so the first UpdateParticles call with no damage turns emission
            // off; a matching state returns early.
            _isParticleEnabled = true;

            CustomInitialize();
        }

        /// <summary>
        /// Only players present in the manager at this moment are collected; shields equipped later
        /// are not picked up here.
        /// </summary>
        protected virtual void CustomInitialize()
        {
            // Populate _shieldPlayers with any players which are equipped
            _shieldPlayers = new List<StandardShieldPlayer>();

            foreach (var player in _weaponPlayerManager.WeaponPlayers)
            {
                var shieldPlayer = player as StandardShieldPlayer;
                if (shieldPlayer != null)
                {
                    _shieldPlayers.Add(shieldPlayer);
                }
            }
        }

        public float CalculateDamage()
        {
            // Calculate the total damage by iterating over the equipped shield players and accumulating their damage
            var baseDamage = 0f;
            // Only shields that report IsReady contribute; with none ready the damage is 0 and
            // Activate spawns nothing.
            foreach (var player in _shieldPlayers)
            {
                if (player.IsReady)
                {
                    baseDamage += player.BlockValue;
                }
            }

            // Only the tier data is taken from the weapon data, at Common rarity; its base damage
            // is replaced by the summed block value before stat scaling.
            var damage = InventoryItemData.GetTieredDamage(_weaponData.damage, ItemRarity.Common);
            // Cloned so that overwriting baseDamage below leaves the shared tiered damage entry
            // untouched.
            damage = damage.Clone();
            damage.baseDamage = baseDamage;

            return _statProvider.GetScaledDamage(damage);
        }

        public override void Shutdown()
        {
            base.Shutdown();

            // Destroy the VFX GameObject
            Destroy(_vfxInstance);
        }

        /// <summary>
        /// Position is refreshed before the damage check so the indicators follow the hero even on
        /// frames with no ready shield.
        /// </summary>
        protected override void Update()
        {
            base.Update();

            // Update the position of the vfxInstance to match the hero's position
            if (_vfxInstance)
            {
                _vfxInstance.transform.position = _heroPositionProvider.GetTargetPosition() + vfxLocalOffset;
            }

            UpdateParticlesAndCasting();

        }

        /// <summary>
        /// Updates the particles and casting of the weapon player.
        /// </summary>
        protected virtual void UpdateParticlesAndCasting()
        {
            // Calculate the current damage of the weapon
            var damage = CalculateDamage();

            // Toggle the particle state based on the damage
            UpdateParticles(damage > 0);

            // Calculate the new scale factor for the vfxInstance
            _scaleFactor = 1f + _characterStatProvider.Range * bonusScalePerRange;

            UpdateIndicatorParticles(_scaleFactor);
        }


        /// <summary>
        /// Decals keep z at 1 and scale only x and y, while particle transforms scale uniformly.
        /// </summary>
        protected void UpdateIndicatorParticles(float scale)
        {
            // Iterate through the list of indicator particles and update their local scale
            foreach (var indicatorParticle in _indicatorParticleTransforms)
            {
                // Scale is set absolutely each frame, so repeated calls do not compound.
                indicatorParticle.transform.localScale = Vector3.one * scale;
            }

            // Iterate through the list of indicator decals and update their local scale
            foreach (var indicatorDecal in _indicatorDecalTransforms)
            {
                indicatorDecal.transform.localScale = new Vector3(scale, scale, 1f);
            }
        }


        public override bool Activate()
        {
            // Calculate the current damage of the weapon
            var damage = CalculateDamage();

            // Calculate the cooldown of the weapon
            var cooldown = GetCooldown();

            // With zero or negative damage no entity is created, but true is still returned so the
            // activation is still treated as done.
            if (damage > 0)
            {
                // Get the default entity manager from the current world
                var entityManager = World.DefaultGameObjectInjectionWorld.EntityManager;

                // Instantiate the casting entity and assign it to a local variable (entity)
                var entity = entityManager.Instantiate(_castingEntity);

                // Get the target position for the caster
                var castPoint = _heroPositionProvider.TargetPosition3;

                // Set the position of the instantiated entity to the cast point
                entityManager.SetComponentData(entity, new Translation { Value = castPoint });

                // Set the rotation of the instantiated entity to the identity quaternion (no rotation)
                entityManager.SetComponentData(entity, new Rotation { Value = Quaternion.identity });

                // Create an attack component for the casting entity and set its damage
                var attackComponent = CreateAttackComponent();
                // Damage is multiplied by the cooldown value, so a block total of 10 with a value
                // of 0.5 yields 5 per pulse.
                attackComponent.damage = damage * cooldown;

                // Assign the attack component to the instantiated entity
                entityManager.SetComponentData(entity, attackComponent);

                // The pulse entity lives a quarter second, so each activation hits only during
                // that short window.
                entityManager.SetComponentData(entity, new LifeTimeComponent()
                    { lifetime = 0.25f, totalLifetime = 0.25f, keepAlive = false });

                // Collider radius grows with range: radius 4, range 10, 0.02 per range gives 4 ×
                // 1.2 = 4.8.
                _colliderCachetor.UpdateCylinderCollider(entityManager, entity, defaultColliderRadius * _scaleFactor);

            }

            return true;
        }

        /// <summary>
        /// Returns weapon attackspeed.
        /// </summary>
        protected override float GetCooldown()
        {
            // Cooldown comes from the attack speed tier at Common rarity regardless of the item's
            // own rarity.
            return InventoryItemData.GetTieredValue(_weaponData.attackSpeed, ItemRarity.Common);
        }

        private void UpdateParticles(bool enable)
        {
            // Check if the particle state needs to be updated
            if (enable == _isParticleEnabled)
            {
                return;
            }

            _isParticleEnabled = enable;

            // Toggle the particle state using the particle system's emission component
            if (_trailParticles != null)
            {
                var emission = _trailParticles.emission;
                emission.enabled = enable;
            }
        }

        public override AttackComponent CreateAttackComponent()
        {
            // Damage starts at 0 here; Activate fills it in after scaling.
            var attackComponent = new AttackComponent
            {
                weapon = _instancedItem.ItemData.ItemID,
                itemInstanceID = _instancedItem.InstanceID,
                damage = 0f,
                force = 0f,
                forceOrigin = new float3(0),
                impactType = impactType,
                shakeType = shakeType,
                alwayPassthrough = true,
                passthroughCount = 0,
                critChance = 0f,
                critModifier = 0f,
                multihit = false,
                stampReset = true,
                isHit = false,
                manually = true
            };

            return attackComponent;
        }
    }
}
