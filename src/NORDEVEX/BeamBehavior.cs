/*
 * Each shot spawns two things: a visual beam emitter GameObject and a separate ECS entity that
 * deals the damage. SpawnProjectile aims along the flat direction to the target, extends the beam
 * to the weapon's range, records it in _beams and then clones the entity converted in Setup. The
 * entity's box collider is stretched along Z by the ratio of beam length to
 * castingEntityDefaultLength. Its AttackComponent and LifeTimeComponent let it hit for
 * beamDuration. Update counts each recorded beam down, stops its particles after fadeDuration and
 * destroys it after beamDuration, optionally keeping it attached to the mounting.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using UnityEngine;
using VContainer;
using static VectorExtensions;

namespace NORDEVEX
{
    public class BeamBehavior : RangedWeaponBehavior
    {
        [SerializeField] private float beamDuration = .5f;
        [SerializeField] private float fadeDuration = .4f;
        [SerializeField] private bool updateSourcePosition;
        [SerializeField] private BeamEmitterV2 beamPrefab;
        [SerializeField] private GameObject castingEntityPrefab;

        /// <summary>
        /// Length along Z that the prefab's collider covers unscaled, used as the divisor for the
        /// stretch ratio.
        /// </summary>
        [SerializeField] private float castingEntityDefaultLength = 10;

        [Inject] private IEntityPropProvider _entityPropProvider;

        
        /// <summary>
        /// This is a class, not a struct, so Update can decrement the timers in place through the
        /// list reference.
        /// </summary>
        public class BeamInfo
        {
            public BeamEmitterV2 emitter;
            public float lifetime;
            public float fadeDuration; // when the fading starts
            public Vector3 targetposition; 
        }
        
        /// <summary>
        /// The behavior owns these emitters: Update destroys each one when it expires, and
        /// OnDestroy destroys any left.
        /// </summary>
        private List<BeamInfo> _beams = new List<BeamInfo>();
        
        private Vector3 _sourcePosition;
        private Vector3 _targetPosition;

        private Entity attackEntity;
        
        private BoxColliderDynamic _boxColliderDynamic;
        
        public override void Setup(StandardRangedWeapon rangedWeapon)
        {
            base.Setup(rangedWeapon);
            
            // Setup must run before any shot, because SpawnCastingEntity clones attackEntity and
            // resizes through _boxColliderDynamic.
            attackEntity = _entityPropProvider.ConvertEntity(castingEntityPrefab);

            _boxColliderDynamic = new BoxColliderDynamic();
            _boxColliderDynamic.GetDefaultBoxGeometry(World.DefaultGameObjectInjectionWorld.EntityManager, attackEntity);
        }

        private void OnDestroy()
        {
            foreach (var beaminfo in _beams)
            {
                // The check skips emitters whose GameObject is already destroyed.
                if(beaminfo.emitter)
                    Destroy(beaminfo.emitter.gameObject);
            }
            _beams.Clear();
        }

        public override void SpawnProjectile(Vector3 sourcePosition, Vector3 targetPosition, bool spawnMuzzle,
            int projectileIdx)
        {
            var p = Instantiate(beamPrefab);
            var go = p.gameObject;

            p.BeamDuration = beamDuration;

            var direction = (targetPosition - sourcePosition).ToPinnedY().normalized;
            var range = rangedWeapon.WeaponStatProvider.GetWeaponRange(rangedWeapon.WeaponData, rangedWeapon.InstancedItem.Rarity,
                rangedWeapon.InstancedItem);
            // The beam length comes from the weapon's range rather than the distance to the
            // target, so it can reach past or fall short of the target.
            var beamTargetPos = sourcePosition + direction * range;
            // Only the height is taken from the target point.
            beamTargetPos.y = targetPosition.y;

            go.transform.rotation = Quaternion.LookRotation(direction, Vector3.up);
            go.transform.position = sourcePosition;
            p.BeamTarget.position = beamTargetPos;

            _sourcePosition = sourcePosition;
            _targetPosition = beamTargetPos;
            
            _beams.Add(
                new BeamInfo()
                {
                    emitter = p,
                    fadeDuration = fadeDuration,
                    lifetime = beamDuration,
                    targetposition = beamTargetPos
                }
            );
            
            // Refreshed right after placing the transform and target, so the first frame already
            // shows the aimed beam.
            p.UpdateBeam();
            
            SpawnCastingEntity(sourcePosition, beamTargetPos, direction);
        }

        private void SpawnCastingEntity(Vector3 sourcePosition, Vector3 beamTargetPos, Vector3 direction)
        {
            var entityManager = World.DefaultGameObjectInjectionWorld.EntityManager;
            var entity = entityManager.Instantiate(attackEntity);
            
            // Flattened so the length, and therefore the ratio, ignores height.
            sourcePosition.y = 0;
            beamTargetPos.y = 0;
            
            // Example: range 15 with the default length 10 gives a ratio of 1.5, so the collider's
            // Z extent is scaled by 1.5. Ratios within 1% of 1 skip the resize.
            var ratio = Vector3.Distance(sourcePosition, beamTargetPos) / castingEntityDefaultLength;
            
            entityManager.SetComponentData(entity, new Translation()
            {
                Value = (Unity.Mathematics.float3) sourcePosition
            });
            
            entityManager.SetComponentData(entity, new Rotation()
            {
                Value = quaternion.LookRotation((Unity.Mathematics.float3)direction, math.up())
            });
            
            // Trigger change dynamic collider shape
            if (Math.Abs(ratio - 1) > 0.01f)
            {
                _boxColliderDynamic.ChangeOneDimensionEntityCollider(
                    entityManager, entity, BoxColliderDynamic.Dimension.Z, ratio);
            }

            var sp = rangedWeapon.WeaponStatProvider;
            var d = rangedWeapon.WeaponData;
            var i = rangedWeapon.InstancedItem;
            
            AttackComponent comp = new AttackComponent()
            {
                weapon = d.ItemID,
                itemInstanceID = i.InstanceID,
                impactType = ImpactType.SingleHit,
                alwayPassthrough = true,
                passthroughCount = 0,
                manually = true
            };

            comp.damage = sp.GetWeaponDamage(d, i.Rarity, i);
            comp.force = sp.GetWeaponKnockback(d, i.Rarity);
            comp.forceOrigin = sourcePosition;
                
            comp.critChance = sp.GetWeaponCritChance(d, i.Rarity, i);
            comp.critModifier = sp.GetWeaponCritModifier(d, i.Rarity, i);
            comp.multihit = false;
            // The hook runs after the stats are filled and before the component is written, so its
            // changes reach the entity.
            PostprocessBehaviorAttackComponent(ref comp);
            
            
            entityManager.SetComponentData(entity, comp);
            // The entity lives exactly as long as the visual beam.
            entityManager.SetComponentData(entity, new LifeTimeComponent()
            {
                lifetime = beamDuration,
                totalLifetime = beamDuration,
                keepAlive = false
            });
        }

        private void Update()
        {
            // The loop runs backward so that RemoveAt(i) does not shift beams that are still to be
            // visited.
            for (int i = _beams.Count - 1; i >= 0; i--)
            {
                var b = _beams[i];

                b.lifetime -= Time.deltaTime;
                b.fadeDuration -= Time.deltaTime;

                if(b.fadeDuration < 0)
                {
                    // After fadeDuration runs out, emission is turned off once and the beam
                    // lingers until lifetime ends.
                    if(b.emitter.EnableParticleEmission)
                        b.emitter.EnableParticleEmission = false;
                }

                if(b.lifetime < 0)
                {   
                    _beams.RemoveAt(i);
                    Destroy(b.emitter.gameObject);
                }
                else
                {
                    if(updateSourcePosition)
                    {
                        var mounting = rangedWeapon.GetMountingTransform();
                        
                        if(mounting)
                        {
                            b.emitter.transform.position = mounting.transform.position;
                            // The end point is rewritten to its stored world position, so only the
                            // source follows the mounting while the beam's end stays where it was
                            // aimed.
                            b.emitter.BeamTarget.transform.position = b.targetposition;
                        }
                    }
                }
            }
        }
    }
}
