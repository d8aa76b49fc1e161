/*
 * Adds a UnitStatComponent holding the unit's enemy ID, ability collection, rewards, health,
 * damage values and modifiers, plus a free four-lane parameters vector. Convert copies each of the
 * 21 fields one to one without checks, so the authored values are the unit's starting stats.
 * Nothing links these fields to the matching ones on UnitMoveComponentAuthoring.
 */
using System;
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;

namespace NORDEVEX
{  
	[DisallowMultipleComponent]
	public class UnitStatComponentAuthoring : MonoBehaviour,IConvertGameObjectToEntity
	{
		[RegisterBinding(typeof(UnitStatComponent), "enemyID")]
		public EnemyID enemyID = default;
		[RegisterBinding(typeof(UnitStatComponent), "isBoss")]
		public bool isBoss = default;
		[RegisterBinding(typeof(UnitStatComponent), "isBerserk")]
		public bool isBerserk = default;
		[RegisterBinding(typeof(UnitStatComponent), "abilityCollectionID")]
		public AbilityCollectionID abilityCollectionID = default;
		[RegisterBinding(typeof(UnitStatComponent), "isAbilitySwitch")]
		public bool isAbilitySwitch = default;
		/// <summary>
		/// The reward amounts are ints copied as authored; a negative value such as -10 gold is not
		/// rejected here.
		/// </summary>
		[RegisterBinding(typeof(UnitStatComponent), "experience")]
		public int experience = default;
		[RegisterBinding(typeof(UnitStatComponent), "gold")]
		public int gold = default;
		[RegisterBinding(typeof(UnitStatComponent), "material")]
		public int material = default;
		[RegisterBinding(typeof(UnitStatComponent), "attackSkillChance")]
		public float attackSkillChance = default;
		[RegisterBinding(typeof(UnitStatComponent), "relocate")]
		public bool relocate = default;
		/// <summary>
		/// health and maxHealth are separate fields, and nothing here relates them; health 150 with
		/// maxHealth 100 reaches the component as 150 and 100.
		/// </summary>
		[RegisterBinding(typeof(UnitStatComponent), "health")]
		public float health = default;
		[RegisterBinding(typeof(UnitStatComponent), "maxHealth")]
		public float maxHealth = default;
		[RegisterBinding(typeof(UnitStatComponent), "damage")]
		public float damage = default;
		[RegisterBinding(typeof(UnitStatComponent), "damageProjectile")]
		public float damageProjectile = default;
		/// <summary>
		/// damageMod and damageTakenMod default to 0 like the other floats, so a fresh authoring
		/// component yields 0 for both unless they are set.
		/// </summary>
		[RegisterBinding(typeof(UnitStatComponent), "damageMod")]
		public float damageMod = default;
		[RegisterBinding(typeof(UnitStatComponent), "flashTime")]
		public float flashTime = default;
		[RegisterBinding(typeof(UnitStatComponent), "damageTakenMod")]
		public float damageTakenMod = default;
		[RegisterBinding(typeof(UnitStatComponent), "discardExp")]
		public bool discardExp = default;
		/// <summary>
		/// variantScale also defaults to 0 and is copied without a lower bound.
		/// </summary>
		[RegisterBinding(typeof(UnitStatComponent), "variantScale")]
		public float variantScale = default;
		[RegisterBinding(typeof(UnitStatComponent), "hasLoot")]
		public bool hasLoot = default;
		/// <summary>
		/// All four lanes are bound, one attribute each, and copied as a whole float4 in Convert.
		/// </summary>
		[RegisterBinding(typeof(UnitStatComponent), "parameters.x",true)][RegisterBinding(typeof(UnitStatComponent), "parameters.y",true)][RegisterBinding(typeof(UnitStatComponent), "parameters.z",true)][RegisterBinding(typeof(UnitStatComponent), "parameters.w",true)]
		public Unity.Mathematics.float4 parameters = default;
		
		/// <summary>
		/// A field added to UnitStatComponent without a matching entry in this initializer keeps
		/// its default after conversion.
		/// </summary>
		public void Convert(Unity.Entities.Entity __entity, Unity.Entities.EntityManager __dstManager, GameObjectConversionSystem __conversionSystem)
		{
			var __componentData = new UnitStatComponent()
			{enemyID = this.enemyID, isBoss = this.isBoss, isBerserk = this.isBerserk, abilityCollectionID = this.abilityCollectionID, isAbilitySwitch = this.isAbilitySwitch, experience = this.experience, gold = this.gold, material = this.material, attackSkillChance = this.attackSkillChance, relocate = this.relocate, health = this.health, maxHealth = this.maxHealth, damage = this.damage, damageProjectile = this.damageProjectile, damageMod = this.damageMod, flashTime = this.flashTime, damageTakenMod = this.damageTakenMod, discardExp = this.discardExp, variantScale = this.variantScale, hasLoot = this.hasLoot, parameters = this.parameters};
			__dstManager.AddComponentData(__entity, __componentData);
		}
	}
}
