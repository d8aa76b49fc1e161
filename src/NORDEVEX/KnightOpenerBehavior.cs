/*
 * Turns hits from a piercing projectile into explosions whose size depends on how far along its
 * pierce chain each hit is. Each attack built by the weapon gets a fresh id in
 * PostProcessAttackComponent, and procDatas records that id with the attack's passthroughCount.
 * ProcOnHit looks that count up again through the hit's atkID and compares it with the hit's
 * passThroughCount to pick the first-pierce or later-pierce scale and damage. Setup and Shutdown
 * reset the id counter, and Shutdown also empties the map.
 */
using System.Collections.Generic;
using UnityEngine;
using VContainer;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;

namespace NORDEVEX {
public class KnightOpenerBehavior : OnImpactBehavior
{
   [SerializeField] private ImpactType impactType = ImpactType.ONE_P_Z;
   [SerializeField] private bool pinYExplosionPierce = true;
   [SerializeField] private ShakeType shakeType;
   [SerializeField] private float pinYPositionFXPierce;
   [SerializeField] private float pinYPositionEntityPierce;

   [SerializeField] bool offsetYExplosionPierce;
   [SerializeField] float offsetYPositionFXPierce;
   [SerializeField] float offsetYPositionEntityPierce;
   
   [SerializeField] private bool useFxDirectionPierce;
   [SerializeField] private float forwardDistancePierce;
   [SerializeField] private Vector3 offsetFXEulerPierce = new (90, 0, 0);
   [SerializeField] private bool useFxForwardPierce;
   [SerializeField] private float distanceFxForwardPierce;
   
   [SerializeField] private float firstPierceScaleEntityExplosion;
   [SerializeField] private float subsequencePierceScaleEntityExplosion;

   private int atkId;
   /// <summary>
   /// Maps an attack id to the passthroughCount it had when it was post-processed. Dictionary.Add
   /// throws on a duplicate key, so ids must stay unique until Shutdown clears the map and resets
   /// atkId.
   /// </summary>
   private Dictionary<int, int> procDatas = new(0);
   
   /// <summary>
   /// Replaces the parent's hit handling without calling base. Unknown ids give a total of 0 and no
   /// explosion. With a total of 3, passThroughCount 2 gives 2 &gt;= 2 and the first-pierce scale,
   /// and passThroughCount 1 gives a later-pierce one. With a total of 1 and no passes left, the
   /// hit still explodes with the first-pierce scale. Every other case does nothing.
   /// </summary>
   public override void ProcOnHit(ProcPoint procPoint)
   {
      int passCountTotal = 0;
      
      if (procDatas.Count > 0 && procDatas.TryGetValue(procPoint.atkID, out int passthroughTotal))
      {
         passCountTotal = passthroughTotal;
      }

      if (procPoint.passThroughCount > 0 && passCountTotal > 0)
      {
         HandleExplosion(procPoint.position, procPoint.direction, procPoint.enProc,procPoint.passThroughCount >= passCountTotal - 1);
      } else if (procPoint.passThroughCount <= 0 && passCountTotal == 1)
      {
         HandleExplosion(procPoint.position, procPoint.direction, procPoint.enProc, true);
      }
   }
   
   public override void Setup(StandardRangedWeapon rangedWeaponBehavior)
   {
      base.Setup(rangedWeaponBehavior);
      atkId = 1;
   }

   public override void Shutdown()
   {
      base.Shutdown();
      atkId = 1;
      procDatas.Clear();
   }

   protected override void CreatAttackComponent(InventoryWeaponData weaponData, IWeaponStatProvider statProvider, InstancedItem instancedItem, 
      Vector3 spawnPos, out AttackComponent attackComponent, bool isFirstImpact = false)
   {
      float damageFirst = statProvider.GetWeaponSecondDamage(weaponData, instancedItem.Rarity, instancedItem);
      float damageSecond = statProvider.GetWeaponThirdDamage(weaponData, instancedItem.Rarity, instancedItem);

      // The first-pierce explosion uses the weapon's second damage stat and later pierces use the
      // third.
      float damage = isFirstImpact ? damageFirst : damageSecond;
      
      attackComponent = new AttackComponent
      {
         weapon = weaponData.ItemID,
         itemInstanceID = instancedItem.InstanceID,
         impactType = impactType,
         shakeType = shakeType,
         alwayPassthrough = false,
         passthroughCount = 10000,
         manually = true,
         damage = damage,
         force = statProvider.GetWeaponKnockback(weaponData, instancedItem.Rarity),
         forceOrigin = spawnPos.ToPinnedY(),
         critChance = statProvider.GetWeaponCritChance(weaponData, instancedItem.Rarity, instancedItem),
         critModifier = statProvider.GetWeaponCritModifier(weaponData, instancedItem.Rarity, instancedItem),
         multihit = false,
         hasProc = false,
      };
      
      PostprocessBehaviorAttackComponent(ref attackComponent);
   }

   public override void PostProcessAttackComponent(ref AttackComponent attackComponent)
   {
      attackComponent.changeLogicPassthrough = true;
      attackComponent.forceCleanDislocating = true;
      attackComponent.id = atkId;
      // The count stored here is what ProcOnHit later treats as the pierce total for this attack
      // id.
      procDatas.Add(atkId, attackComponent.passthroughCount);
      atkId += 1;
   }

   public override void PostProcessProjectileComponent(ref ProjectileComponent projectileCom)
   {
     // Does not call base, so this class never applies the parent's clean-mode setting. The trail
     // flag is reset to its default value instead.
     projectileCom.particleKeepTrail = default(ProjectileParticleKeepTrail);
   }

   protected override void HandleExplosion(Vector3 position, Vector3 direction, Entity entityTriggerProc, bool isFirstImpact = false)
   {
      // Writes the inherited field that SpawnExplosionEntity multiplies into the AoE radius. The
      // value stays set after this call.
      scaleEntityExplosion = isFirstImpact ? firstPierceScaleEntityExplosion : subsequencePierceScaleEntityExplosion;
      SpawnExplosionEntity(position, direction, useFxDirectionPierce, pinYExplosionPierce,
         offsetYExplosionPierce, pinYPositionEntityPierce, offsetYPositionEntityPierce, forwardDistancePierce, entityTriggerProc, out float aoe, isFirstImpact);
      SpawnExplosionFX(explosionPrefab, position, direction, aoe, pinYExplosionPierce,
         offsetYExplosionPierce, pinYPositionFXPierce, offsetYPositionFXPierce, offsetFXEulerPierce, useFxForwardPierce, distanceFxForwardPierce);

      PlayExplosionSFX();
   }
}
}
