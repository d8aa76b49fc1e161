/*
 * Fires a spread of secondary projectiles from each hit point. Each hit first spawns a pooled
 * explosion effect and sound at once. It then queues a delayed action that, after
 * timeStartSpawnSubArrow seconds, instantiates extra projectile entities from a converted prefab.
 * These spread outward on the horizontal plane. Their number comes from the weapon's
 * pass-through-count stat plus any matching power-up. Update counts the queued actions down and
 * runs each one once. Shutdown drops any that are still pending.
 */
using System.Collections.Generic;
using UnityEngine;
using VContainer;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using Quaternion = UnityEngine.Quaternion;
using Vector3 = UnityEngine.Vector3;

namespace NORDEVEX
{
   public class MultipleProjectilesBehavior : RangedWeaponBehavior
   {
      [SerializeField] private bool debug;
      [SerializeField] private ImpactType projectImpactType = ImpactType.ONE_P_Z;
      [SerializeField] private GameObject projectileEntityPrefab;
      [SerializeField] private float pinYPositionEntity = 1.5f;
      [SerializeField] private GameObject explosionVFX;
      [SerializeField] private AudioBundle projectileSound;
      [SerializeField] private AudioBundle explosionSound;

      [SerializeField] private float protoSpeedModifier = 0.7f;
      [SerializeField] private float speedIncreaseOverTimeModifier = 1f;

      [SerializeField] private float distanceProjectile;
      [SerializeField] private int passthroughtCountSubArrow = 1;
      
      [SerializeField] private float posYExplosion;
      [SerializeField] private float lifeTimeExplosion = 1f;
      
      [SerializeField] private float timeStartSpawnSubArrow = 0.1f;

      [SerializeField] private float scaleExplosionVFX = 1f;

      [SerializeField] private bool randomCompletely;
      [SerializeField] [Range(0, 360)] private float maxArc = 360;
      [SerializeField] [Range(0, 1)] private float minAngleBw2ArrowsPercent = 0.3f;
      [SerializeField] private bool maxArcByAmount;

      [SerializeField] private float scaleMaxArcByAmount = 30f;
      
      [Inject] private IEntityPropProvider _entityPropProvider;
      [Inject] private IProximityProvider _proximityProvider;
      [Inject] protected ISoundPlayer _soundPlayer;
/// <summary>
/// Pending sub-arrow spawns, drained by Update.
/// </summary>
private List<DelayAction> _delayActions = new List<DelayAction>();

      
      private Entity attackEntity;
      private EntityManager entityManager;
      public override void Setup(StandardRangedWeapon rangedWeaponBehavior)
      {
         base.Setup(rangedWeaponBehavior);
         // Converts the prefab once into a template entity, and each sub-arrow is instantiated
         // from it.
         attackEntity = _entityPropProvider.ConvertEntity(projectileEntityPrefab);
         entityManager = World.DefaultGameObjectInjectionWorld.EntityManager;
      }

      //Create explosion effects (for projectiles) and sound effects
      private void SpawnExplosion(ProcPoint procPoint)
      {
         if (explosionVFX)
         {
            // The object is taken from the pool at the hit point, then its height is replaced with
            // the fixed posYExplosion.
            GameObject expObj = PoolManager.GetPool(explosionVFX)
               .RetrieveObject(procPoint.position, Quaternion.identity);
            Vector3 expObjPos = expObj.transform.position;

            expObj.transform.localScale = Vector3.one * scaleExplosionVFX;
            expObjPos.y = posYExplosion;
            expObj.transform.position = expObjPos;

            // The sound is inside the VFX check, so it plays only when an explosion prefab is
            // assigned.
            if (explosionSound)
            {
               _soundPlayer.PlayThrottledSFXSound(explosionSound);
            }

            DelayedPoolManager.Instance.AddToPoolLater(expObj, lifeTimeExplosion);
         }
      }

      /// <summary>
      /// Linear arc sizing, for example 4 arrows × 30 gives a 120 degree spread.
      /// </summary>
      private float CalculateArcByAmount(int amount)
      {
         return amount * scaleMaxArcByAmount;
      }
      /*
       * count track what if the current arrow is the first arrow
       * and track to prevent the previous arrow's position increment
       * totalAngle track the draw of the x-axis {x-direction, y-direction} with the arrow that spawn
       * minAngleBw2Arrow the minimum angle
       * to prevent all arrow fire in one direction we have the angleOffset to increase the offset range
       */
      private float3 CalculateSubArrowsDirection(float minAngleBw2Arrow, float anglePerArrow,
         ref int count,ref float totalAngle, ref float angleOffset)
      {
         // A random yaw rotated about the Y axis, so every direction lies flat on the XZ plane.
         float useAngleRandom = UnityEngine.Random.Range(0f, 360f);
         float3 arrowDir = math.mul(quaternion.Euler(0, math.radians(useAngleRandom),0f), math.forward());
         
         // In fully random mode every arrow keeps its own independent random yaw. Otherwise the
         // first arrow sets the starting angle and later arrows step onward from it.
         if (!randomCompletely)
         {
            if (count != 0)
            {
               //track the angle increase till reach the max x-direction
               float angleDraw = UnityEngine.Random.Range(minAngleBw2Arrow, anglePerArrow + angleOffset);
               angleOffset = (anglePerArrow - angleDraw);

               totalAngle += angleDraw;
            
               arrowDir = math.mul(quaternion.Euler(0, math.radians(totalAngle), 0), math.forward());
            }
            else
            {
               totalAngle = useAngleRandom;
            }
         }

         // Advancing the counter after the first arrow switches later calls into stepping mode.
         count += 1;

         return arrowDir;
      }

      private void SpawnSubArrows(ProcPoint procPoint)
      {
         int additionArrows;
         // The extra arrow count comes from the tiered secondary stat for pass-through count,
         // truncated to an int. If the stat is absent the base count is 0.
         if (InventoryItemData.GetKeyedTieredValue(rangedWeapon.WeaponData.secondaryStats, rangedWeapon.InstancedItem.Rarity, 
                ItemStatID.WeaponPassThroughCount, out float addition))
         {
            additionArrows = (int) addition;
         }
         else
         {
            additionArrows = 0;
         }

         if (rangedWeapon.InstancedItem.PowerUps != null)
         {
            // Only the first power-up with this stat is added, rounded to the nearest integer.
            int index = rangedWeapon.InstancedItem.PowerUps.FindIndex((itemPowerUp) =>
               itemPowerUp.itemStatID == ItemStatID.WeaponPassThroughCount);
            
            if (index != -1)
            {
               additionArrows += Mathf.RoundToInt(rangedWeapon.InstancedItem.PowerUps[index].value);
            }
         }
         
         // A zero or negative total spawns nothing and plays no sound.
         if (additionArrows > 0)
         {
            if (debug)
            {
               Debug.Log("Crossbow5 proc amount: " + additionArrows);
            }
            
            float maxArcReal = maxArc;
            if (maxArcByAmount)
            {
               maxArcReal = CalculateArcByAmount(additionArrows);
            }

            // Spreads the arc over the gaps between arrows. For example 360 over 5 arrows gives 90
            // per step and a 27 minimum with the default 0.3. A single arrow divides by 1, so no
            // division by zero occurs.
            float anglePerArrow = maxArcReal / ((additionArrows > 1) ? (additionArrows - 1) : 1);
            float minAngleBw2Arrow = anglePerArrow * minAngleBw2ArrowsPercent;

            //track the current arrow
            int count = 0;
            float angleOffset = 0;
            float totalAngle = 0;

            for (int j = 0; j < additionArrows; j++)
            {
               float3 arrowDir = CalculateSubArrowsDirection(minAngleBw2Arrow, 
                  anglePerArrow,ref count,ref totalAngle, ref angleOffset);
               
               Entity instance = entityManager.Instantiate(attackEntity);

               var weaponStatProvider = rangedWeapon.WeaponStatProvider;
               var weaponData = rangedWeapon.WeaponData;
               var instancedItem = rangedWeapon.InstancedItem;
               // Each arrow starts distanceProjectile away from the hit, along its own direction,
               // at a fixed height.
               float3 spawnPos = procPoint.position + (arrowDir * distanceProjectile);

               spawnPos.y = pinYPositionEntity;
               
               entityManager.SetComponentData(instance, new Translation { Value = spawnPos });
               
               AttackComponent atkCom = new()
               {
                  weapon = weaponData.ItemID, itemInstanceID = instancedItem.InstanceID,
                  impactType = projectImpactType, alwayPassthrough = false,
                  passthroughCount = passthroughtCountSubArrow + Mathf.RoundToInt(weaponStatProvider.CharacterStat.pierce),
                  damage = weaponStatProvider.GetWeaponSecondDamage(weaponData, instancedItem.Rarity,instancedItem), 
                  force = weaponStatProvider.GetWeaponKnockback(weaponData, instancedItem.Rarity),
                  forceOrigin = spawnPos.toPinnedY(),
                  critChance = weaponStatProvider.GetWeaponCritChance(weaponData, instancedItem.Rarity,instancedItem),
                  critModifier = weaponStatProvider.GetWeaponCritModifier(weaponData, instancedItem.Rarity,instancedItem),
                  multihit = false, hasProc = false, enProc = procPoint.enProc, useDiscardAtk = true, forceCleanDislocating = true, cleanByDislocating = true,
                  manually = false,
               };
               
               PostprocessBehaviorAttackComponent(ref atkCom);
               
               entityManager.SetComponentData(instance, atkCom);
               
               // Aim point 5 units out along the arrow's direction at the same fixed height. It is
               // passed to CreateProjectileComponent as the target.
               float3 targetProject = procPoint.position + arrowDir * 5;
               targetProject.y = pinYPositionEntity;
               Quaternion rotation = Quaternion.LookRotation(arrowDir) *
                                     rangedWeapon.WeaponShotType.projectileOffsetRotate;

               entityManager.SetComponentData(instance, new Rotation { Value = rotation });
               
               // The Bezier flag is derived from the shot type's orbit type.
               ProjectileComponent projectileComponent = rangedWeapon.CreateProjectileComponent(
                  arrowDir, spawnPos,
                  (Vector3.zero, Vector3.zero), targetProject,
                  rangedWeapon.WeaponShotType.projectileOffsetRotate,
                  rangedWeapon.WeaponShotType.projectileOrbitType,
                  projectImpactType,
                  rangedWeapon.WeaponShotType.projectileOrbitType == ProjectileOrbitType.Bezier);

               //0.7f to set the proto speed same as crossbow arrow
               projectileComponent.speed *= protoSpeedModifier;
               projectileComponent.speedIncreaseOverTime *= speedIncreaseOverTimeModifier;
               projectileComponent.particleKeepTrail = ProjectileParticleKeepTrail.ENABLE;
               
               entityManager.SetComponentData(instance, projectileComponent);

               // Entities throws when SetComponentData targets a component the entity lacks, so
               // the scale is added when the prefab did not bake one.
               if (entityManager.HasComponent<CompositeScale>(instance))
               {
                  entityManager.SetComponentData(instance, new CompositeScale
                  {
                     Value = float4x4.Scale(rangedWeapon.WeaponShotType.projectileScale)
                  });
               }
               else
               {
                  entityManager.AddComponentData(instance, new CompositeScale
                  {
                     Value = float4x4.Scale(rangedWeapon.WeaponShotType.projectileScale)
                  });
               }
            }
            
            // One throttled sound for the whole batch, played after every arrow is spawned.
            _soundPlayer.PlayThrottledSFXSound(projectileSound);
         }
      }
      
      public override void ProcOnHit(ProcPoint procPoint)
      {
         base.ProcOnHit(procPoint);

         SpawnExplosion(procPoint);
         // Captures procPoint so the delayed spawn uses this hit's position and trigger entity.
         _delayActions.Add(new DelayAction(timeStartSpawnSubArrow,
            () => SpawnSubArrows(procPoint)));
      }

      /// <summary>
      /// Does not call base, so only this flag is set here.
      /// </summary>
      public override void PostProcessAttackComponent(ref AttackComponent atkCom)
      {
         atkCom.forceCleanDislocating = true;
      }

      public override void PostProcessProjectileComponent(ref ProjectileComponent projectileComponent)
      {
         projectileComponent.particleKeepTrail = ProjectileParticleKeepTrail.ENABLE;
      }

      private void Update()
      {
         // Entries that reach zero are invoked once and removed. The i-- stops the element that
         // shifts into slot i from being skipped.
         for (int i = 0; i < _delayActions.Count; i++) {
            var action = _delayActions[i];
            action.remainingTime -= Time.deltaTime;
            if (action.remainingTime <= 0) {
               action.action?.Invoke();
               _delayActions.RemoveAt(i);
               i--;
            }
         }
      }
      
      public override void Shutdown()
      {
         base.Shutdown();
         // Clearing drops queued spawns so they cannot fire after shutdown.
         _delayActions.Clear();
      }
   }
}
