/*
 * Each attack starts by deciding whether it procs and, if so, whether the proc is fire or ice. The
 * weapon and its slash trail are then recoloured to match, and the outgoing attack component is
 * rewritten. Setup has to run first: it subscribes HandleBeginAction, caches the melee weapon and
 * reads any bonus proc chance from power-ups. HandleBeginAction stores the chosen mode in
 * _currentProcMode, and PostProcessAttackComponent reads it later for the same attack.
 */
using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    public class AlternativeVersionBehavior : MeleeWeaponBehavior
    {
        [Header("Trigger")]
        [SerializeField] private TriggerPattern triggerPattern;
        /// <summary>
        /// In cyclical mode an attack triggers when AttackCount is a multiple of this value; with
        /// 3, counts 0, 3 and 6 trigger. With the default of 1, every attack triggers.
        /// </summary>
        [SerializeField] private int triggerEveryHit = 1;

        [Header("Material Config")]
        [SerializeField] public List<MaterialConfigurationSet> weaponMaterialConfigurations;
        [SerializeField] public List<MaterialConfigurationSet> trailMaterialConfigurations;
        [SerializeField] private ImpactType impactTypeIce;
        [SerializeField] private ImpactType impactTypeFire;
        /// <summary>
        /// Each of these indices selects from both material configuration lists, so with the
        /// defaults 1, 2 and 0 each list needs at least three sets.
        /// </summary>
        [SerializeField] private int setIndexFire = 1;
        [SerializeField] private int setIndexIce = 2;
        [SerializeField] private int setIndexDefault;

        [Header("Trail Config")]
        [SerializeField] private SlashTrailBehavior slashTrailBehavior;

        [Header("Proc Value Config")]
        [SerializeField] private float coldDamageMultiplier = 0.5f;
        [SerializeField] private float coldSpeedMultiplier = 0.25f;

        public enum ProcMode
        {
            NonProc,
            Fire,
            Ice
        }

        StandardMeleeWeapon _meleeWeapon;
        ProcMode _currentProcMode;
        /// <summary>
        /// In chance mode this is added to the tiered base chance. It stays 0 unless Setup finds an
        /// OnHitChance power-up.
        /// </summary>
        float bonusProcChance;

        public override void Setup(ItemPlayerBase weaponPlayer)
        {
            base.Setup(weaponPlayer);
            weapon.OnBeginAction += HandleBeginAction;
            if (weaponPlayer is StandardMeleeWeapon)
            {
                _meleeWeapon = weaponPlayer as StandardMeleeWeapon;
            }
            else
            {
                Debug.LogWarning("Invalid player");
            }
            slashTrailBehavior.TryInitializeMaterials();
            var instancedItem = weapon.InstancedItem;

            if (instancedItem?.PowerUps != null)
            {
                // Find the index of the element that matches the predicate
                var index = instancedItem.PowerUps.FindIndex(x => x.itemStatID == ItemStatID.OnHitChance);
                // Check if the element was found
                if (index != -1)
                {
                    // Only the first OnHitChance power-up counts; FindIndex stops there, so later
                    // duplicates are ignored.
                    bonusProcChance = instancedItem.PowerUps[index].value;
                }
            }
        }

        
        private void HandleBeginAction()
        {
            if (CheckTriggering())
            {
                // Fire and ice each have an even chance. The same roll picks both the mode and the
                // material set, so the effect and the visuals always agree.
                bool choice = RGUtility.Chancef(0.5f);
                _currentProcMode = choice ? ProcMode.Fire : ProcMode.Ice;
                ConfigureFX(choice ? setIndexFire : setIndexIce);
            }
            else
            {
                _currentProcMode = ProcMode.NonProc;
                // Switching back to the default set removes any fire or ice look left over from
                // the previous attack.
                ConfigureFX(setIndexDefault);

            }
        }

        public override void PostProcessAttackComponent(ref AttackComponent attackComponent)
        {
            // Attacks that did not proc pass through unchanged.
            if (_currentProcMode == ProcMode.NonProc) return;
            // A fire burn uses the weapon's second damage as its value. An ice chill uses the
            // tiered special proc value instead. Both share the tiered proc duration.
            float procValue = _meleeWeapon.WeaponStatProvider.GetWeaponSecondDamage(_meleeWeapon.WeaponData, _meleeWeapon.InstancedItem.Rarity, _meleeWeapon.InstancedItem);
            InventoryItemData.GetKeyedTieredValue(_meleeWeapon.WeaponData.secondaryStats, _meleeWeapon.InstancedItem.Rarity, ItemStatID.OnHitDuration, out float procDuration);
            InventoryItemData.GetKeyedTieredValue(_meleeWeapon.WeaponData.secondaryStats, _meleeWeapon.InstancedItem.Rarity, ItemStatID.OnHitSpecialProcValue, out float chillBoost);
            if (_currentProcMode == ProcMode.Fire)
            {
                attackComponent.impactType = impactTypeFire;
                attackComponent.hasProc = true;
                // The proc roll already happened when the attack began, so the proc data carries a
                // chance of 1.
                attackComponent.procData = new ProcData{statusEffectID = StatusEffectID.Burn, chance =1 , duration =  procDuration, value = procValue};
            }
            else if (_currentProcMode == ProcMode.Ice)
            {
                attackComponent.impactType = impactTypeIce;
                attackComponent.hasProc = true;
                attackComponent.procData = new ProcData{statusEffectID = StatusEffectID.Chill, chance =1 , duration =  procDuration, value = chillBoost};
                attackComponent.damage *= 1 + coldDamageMultiplier;
            }
        }

        /// <summary>
        /// Every configuration in the chosen set is applied to the weapon material. Then every
        /// trail configuration is applied to each instanced material of the slash trail.
        /// </summary>
        private void ConfigureFX(int setIndex)
        {
            foreach (MaterialConfiguration materialConfig in weaponMaterialConfigurations[setIndex].configs)
            {
                materialConfig.Apply(_meleeWeapon.WeaponMaterial);
            }

            foreach (MaterialConfiguration materialConfig in trailMaterialConfigurations[setIndex].configs)
            {
                foreach (InstancedMaterialHelper slashTrailBehaviorMaterialHelper in slashTrailBehavior.MaterialHelpers)
                {
                    materialConfig.Apply(slashTrailBehaviorMaterialHelper.InstancedMaterial);
                }
            }
        }
        
        bool CheckTriggering()
        {
            bool triggering = false;
            if (triggerPattern == TriggerPattern.Cyclical)
            {
                if (weapon.AttackCount % triggerEveryHit == 0) triggering = true;
            }
            else if (triggerPattern == TriggerPattern.Chance)
            {
                // If the weapon data has no tiered OnHitChance entry for this rarity, the base
                // chance is 0 and only the power-up bonus counts. Example: a base of 0.1 plus a
                // bonus of 0.05 triggers when the roll in [0, 1] falls below 0.15.
                float baseProcChance = InventoryItemData.GetKeyedTieredValue(_meleeWeapon.WeaponData.secondaryStats,
                    _meleeWeapon.InstancedItem.Rarity, ItemStatID.OnHitChance,
                    out float baseprocChance)
                    ? baseprocChance
                    : 0;
                if (Random.Range(0f, 1f) < (baseProcChance + bonusProcChance))
                {
                    triggering = true;
                }
            }
            return triggering;
        }
    }
}
