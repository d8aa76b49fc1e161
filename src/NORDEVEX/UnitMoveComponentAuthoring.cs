/*
 * Adds a UnitMoveComponent to the converted entity from a wide set of Inspector fields covering
 * avoidance, knockback, erratic movement, charging, suction, hit timing, lifetime, speed
 * modifiers, and unit-type and buff flags. Convert copies every field one to one, with no checks
 * or derived values, so the authored values are the unit's starting movement state. enemyID and
 * isBoss also exist on UnitStatComponentAuthoring; the two are authored separately, and nothing
 * here keeps them equal.
 */
using System;
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;

namespace NORDEVEX
{  
	[DisallowMultipleComponent]
	public class UnitMoveComponentAuthoring : MonoBehaviour,IConvertGameObjectToEntity
	{
		[RegisterBinding(typeof(UnitMoveComponent), "enemyID")]
		public EnemyID enemyID = default;
		/// <summary>
		/// Vector fields are bound one attribute per lane. Each attribute names its lane, so the z,
		/// x, y order still pairs each lane with the lane of the same name.
		/// </summary>
		[RegisterBinding(typeof(UnitMoveComponent), "avoidanceDirection.z",true)][RegisterBinding(typeof(UnitMoveComponent), "avoidanceDirection.x",true)][RegisterBinding(typeof(UnitMoveComponent), "avoidanceDirection.y",true)]
		public Unity.Mathematics.float3 avoidanceDirection = default;
		[RegisterBinding(typeof(UnitMoveComponent), "avoidanceSpeed")]
		public float avoidanceSpeed = default;
		[RegisterBinding(typeof(UnitMoveComponent), "avoidanceDistance")]
		public float avoidanceDistance = default;
		/// <summary>
		/// Not normalized either, and knockbackForce and knockbackDamping stay separate floats, so
		/// conversion applies no scaling to this direction.
		/// </summary>
		[RegisterBinding(typeof(UnitMoveComponent), "knockbackDirection.x",true)][RegisterBinding(typeof(UnitMoveComponent), "knockbackDirection.y",true)][RegisterBinding(typeof(UnitMoveComponent), "knockbackDirection.z",true)]
		public Unity.Mathematics.float3 knockbackDirection = default;
		[RegisterBinding(typeof(UnitMoveComponent), "isErraticMovement")]
		public bool isErraticMovement = default;
		/// <summary>
		/// Stored whether or not isErraticMovement is set; the flag and the vector are copied
		/// independently.
		/// </summary>
		[RegisterBinding(typeof(UnitMoveComponent), "erraticDirection.x",true)][RegisterBinding(typeof(UnitMoveComponent), "erraticDirection.y",true)][RegisterBinding(typeof(UnitMoveComponent), "erraticDirection.z",true)]
		public Unity.Mathematics.float3 erraticDirection = default;
		[RegisterBinding(typeof(UnitMoveComponent), "knockbackForce")]
		public float knockbackForce = default;
		[RegisterBinding(typeof(UnitMoveComponent), "knockbackDamping")]
		public float knockbackDamping = default;
		[RegisterBinding(typeof(UnitMoveComponent), "isKnockbackResist")]
		public bool isKnockbackResist = default;
		[RegisterBinding(typeof(UnitMoveComponent), "isStationary")]
		public bool isStationary = default;
		[RegisterBinding(typeof(UnitMoveComponent), "lockRotation")]
		public bool lockRotation = default;
		[RegisterBinding(typeof(UnitMoveComponent), "chargingForce")]
		public float chargingForce = default;
		[RegisterBinding(typeof(UnitMoveComponent), "pushingForce")]
		public float pushingForce = default;
		[RegisterBinding(typeof(UnitMoveComponent), "pushed")]
		public bool pushed = default;
		[RegisterBinding(typeof(UnitMoveComponent), "collide")]
		public bool collide = default;
		/// <summary>
		/// Flags such as die, invulnerable and untargetable can be authored as true, and conversion
		/// sets them exactly as entered.
		/// </summary>
		[RegisterBinding(typeof(UnitMoveComponent), "die")]
		public bool die = default;
		[RegisterBinding(typeof(UnitMoveComponent), "invulnerable")]
		public bool invulnerable = default;
		[RegisterBinding(typeof(UnitMoveComponent), "untargetable")]
		public bool untargetable = default;
		[RegisterBinding(typeof(UnitMoveComponent), "keepAlive")]
		public bool keepAlive = default;
		/// <summary>
		/// age and lifetime both default to 0, and hasLifetime to false. Convert does not compare
		/// them, so an age of 5 against a lifetime of 3 passes through unchanged.
		/// </summary>
		[RegisterBinding(typeof(UnitMoveComponent), "age")]
		public float age = default;
		[RegisterBinding(typeof(UnitMoveComponent), "hasLifetime")]
		public bool hasLifetime = default;
		[RegisterBinding(typeof(UnitMoveComponent), "lifetime")]
		public float lifetime = default;
		/// <summary>
		/// Bound in y, z, x order; as with the other vectors, each attribute names its own lane.
		/// </summary>
		[RegisterBinding(typeof(UnitMoveComponent), "chargeDirection.y",true)][RegisterBinding(typeof(UnitMoveComponent), "chargeDirection.z",true)][RegisterBinding(typeof(UnitMoveComponent), "chargeDirection.x",true)]
		public Unity.Mathematics.float3 chargeDirection = default;
		[RegisterBinding(typeof(UnitMoveComponent), "charging")]
		public bool charging = default;
		[RegisterBinding(typeof(UnitMoveComponent), "chargingNoise")]
		public bool chargingNoise = default;
		[RegisterBinding(typeof(UnitMoveComponent), "chargeSystem")]
		public bool chargeSystem = default;
		[RegisterBinding(typeof(UnitMoveComponent), "vectorFieldClamping")]
		public bool vectorFieldClamping = default;
		[RegisterBinding(typeof(UnitMoveComponent), "collideVectorField")]
		public bool collideVectorField = default;
		[RegisterBinding(typeof(UnitMoveComponent), "hitDistance")]
		public float hitDistance = default;
		/// <summary>
		/// The hit timing floats start at 0 unless authored; nothing here ties hitTimer to
		/// nextHitIntervalMod.
		/// </summary>
		[RegisterBinding(typeof(UnitMoveComponent), "hitTimer")]
		public float hitTimer = default;
		[RegisterBinding(typeof(UnitMoveComponent), "nextHitIntervalMod")]
		public float nextHitIntervalMod = default;
		/// <summary>
		/// isBoss, isLevelBoss and isElite are independent booleans, so more than one can be true
		/// on the same unit.
		/// </summary>
		[RegisterBinding(typeof(UnitMoveComponent), "isBoss")]
		public bool isBoss = default;
		[RegisterBinding(typeof(UnitMoveComponent), "isLevelBoss")]
		public bool isLevelBoss = default;
		[RegisterBinding(typeof(UnitMoveComponent), "isElite")]
		public bool isElite = default;
		[RegisterBinding(typeof(UnitMoveComponent), "eliteMoveSystem")]
		public bool eliteMoveSystem = default;
		[RegisterBinding(typeof(UnitMoveComponent), "isMarked")]
		public bool isMarked = default;
		/// <summary>
		/// The suction point and its strength are separate fields, both copied as authored; a
		/// suckForce of 0 still carries its origin.
		/// </summary>
		[RegisterBinding(typeof(UnitMoveComponent), "suckForceOrigin.x",true)][RegisterBinding(typeof(UnitMoveComponent), "suckForceOrigin.y",true)][RegisterBinding(typeof(UnitMoveComponent), "suckForceOrigin.z",true)]
		public Unity.Mathematics.float3 suckForceOrigin = default;
		[RegisterBinding(typeof(UnitMoveComponent), "suckForce")]
		public float suckForce = default;
		/// <summary>
		/// speedMod and levelSpeedMod default to 0 like every other float here, so a fresh
		/// authoring component yields 0 for both unless they are set in the Inspector.
		/// </summary>
		[RegisterBinding(typeof(UnitMoveComponent), "speedMod")]
		public float speedMod = default;
		[RegisterBinding(typeof(UnitMoveComponent), "levelSpeedMod")]
		public float levelSpeedMod = default;
		[RegisterBinding(typeof(UnitMoveComponent), "isBuffType")]
		public bool isBuffType = default;
		/// <summary>
		/// The three buff flags are copied regardless of isBuffType, so they can be true while
		/// isBuffType is false.
		/// </summary>
		[RegisterBinding(typeof(UnitMoveComponent), "buffHealth")]
		public bool buffHealth = default;
		[RegisterBinding(typeof(UnitMoveComponent), "buffSpeed")]
		public bool buffSpeed = default;
		[RegisterBinding(typeof(UnitMoveComponent), "buffDamage")]
		public bool buffDamage = default;
		[RegisterBinding(typeof(UnitMoveComponent), "cold")]
		public bool cold = default;
		
		/// <summary>
		/// The initializer names the fields in the order they are declared above. A field added to
		/// UnitMoveComponent needs both a matching authoring field and an entry here; otherwise it
		/// keeps its default after conversion.
		/// </summary>
		public void Convert(Unity.Entities.Entity __entity, Unity.Entities.EntityManager __dstManager, GameObjectConversionSystem __conversionSystem)
		{
			var __componentData = new UnitMoveComponent()
			{enemyID = this.enemyID, avoidanceDirection = this.avoidanceDirection, avoidanceSpeed = this.avoidanceSpeed, avoidanceDistance = this.avoidanceDistance, knockbackDirection = this.knockbackDirection, isErraticMovement = this.isErraticMovement, erraticDirection = this.erraticDirection, knockbackForce = this.knockbackForce, knockbackDamping = this.knockbackDamping, isKnockbackResist = this.isKnockbackResist, isStationary = this.isStationary, lockRotation = this.lockRotation, chargingForce = this.chargingForce, pushingForce = this.pushingForce, pushed = this.pushed, collide = this.collide, die = this.die, invulnerable = this.invulnerable, untargetable = this.untargetable, keepAlive = this.keepAlive, age = this.age, hasLifetime = this.hasLifetime, lifetime = this.lifetime, chargeDirection = this.chargeDirection, charging = this.charging, chargingNoise = this.chargingNoise, chargeSystem = this.chargeSystem, vectorFieldClamping = this.vectorFieldClamping, collideVectorField = this.collideVectorField, hitDistance = this.hitDistance, hitTimer = this.hitTimer, nextHitIntervalMod = this.nextHitIntervalMod, isBoss = this.isBoss, isLevelBoss = this.isLevelBoss, isElite = this.isElite, eliteMoveSystem = this.eliteMoveSystem, isMarked = this.isMarked, suckForceOrigin = this.suckForceOrigin, suckForce = this.suckForce, speedMod = this.speedMod, levelSpeedMod = this.levelSpeedMod, isBuffType = this.isBuffType, buffHealth = this.buffHealth, buffSpeed = this.buffSpeed, buffDamage = this.buffDamage, cold = this.cold};
			__dstManager.AddComponentData(__entity, __componentData);
		}
	}
}
