/*
 * Per-unit stat component combining identity and boss flags, the ability collection to use,
 * experience, gold and material rewards, health and damage values with their modifiers, and a
 * four-float parameter slot.
 */
using Unity.Entities;
using Unity.Mathematics;

namespace NORDEVEX
{
    public struct UnitStatComponent : IComponentData
    {
        public EnemyID enemyID;
        public bool isBoss;
        public bool isBerserk;
        public AbilityCollectionID abilityCollectionID;
        public bool isAbilitySwitch;
        public int experience;
        public int gold;
        public int material;

        public float attackSkillChance;
        public bool relocate;
        public float health;
        public float maxHealth;
        public float damage;
        public float damageProjectile; //For unit that spawn projectile

        public float damageMod;
        public float flashTime;

        public float damageTakenMod;
        public bool discardExp;

        public float variantScale;

        public bool hasLoot;

        /// <summary>
        /// Four generic floats whose meaning is not fixed by this struct.
        /// </summary>
        public float4 parameters;
    }
}
