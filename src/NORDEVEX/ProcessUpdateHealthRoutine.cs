/*
 * Drains health over time as a percentage of max health, stopping at a threshold, and builds a
 * translated description with both percentages. Fractional amounts build up in bounsHealth across
 * updates and are applied only in whole points; OnLevelStart resets the accumulator.
 */
using UnityEngine;

namespace NORDEVEX
{
    [CreateAssetMenu(menuName = "Database/Stage/ProcessUpdateHealthRoutine")]
    public class ProcessUpdateHealthRoutine : ItemBehaviorRoutine
    {
        public float percentHealth;
        public float thresholdMaxHealth;
        public bool isContinuousUpdatingHP;
        public bool isRecoveryHP;
        public string description;
        
        /// <summary>
        /// Accumulated, not yet applied drain in health points; keeps the fractional remainder
        /// between updates.
        /// </summary>
        private float bounsHealth;

        /// <summary>
        /// When isContinuousUpdatingHP is off, each OnUpdate call adds the full per-second amount
        /// instead of a per-frame share.
        /// </summary>
        public override bool IsContinuousUpdating => isContinuousUpdatingHP;

        public override void OnUpdate(ICharacterStatProvider statProvider, ICharacterActor characterActor, InstancedItem instancedItem)
        {
            float maxHealth = statProvider.MaxHealth;
            // percentHealth and thresholdMaxHealth are whole percentages: max 200 and threshold 50
            // give a floor of 100 health.
            float limitHealth = maxHealth * thresholdMaxHealth / 100f;
            float currentHealth = statProvider.Health;
            float damageAmountPerSecond = maxHealth * percentHealth / 100f;
            // Max 200 and percentHealth 1 give 2 points per second, spread over frames by
            // deltaTime.
            float amountDamage = damageAmountPerSecond * Time.deltaTime;
            bounsHealth += isContinuousUpdatingHP? amountDamage : damageAmountPerSecond;
            int amountHealth = Mathf.FloorToInt(bounsHealth);
            // Health changes only when isRecoveryHP is false.
            if (!isRecoveryHP)
            {
                if (currentHealth <= limitHealth)
                {
                    // At or below the floor the accumulator is emptied, so drain restarts from
                    // zero if health rises above it again.
                    bounsHealth = 0;
                    return;
                }
                // Only whole amounts above the per-second rate are applied: at 2 per second the
                // accumulator must reach 3, about 1.5 seconds, before 3 points are taken.
                if (amountHealth > damageAmountPerSecond && currentHealth > limitHealth )
                {
                    float newHealth = currentHealth - amountHealth;
                    statProvider.Health = Mathf.Min(newHealth, maxHealth);
                    // Each applied drain counts as one damage event for the floor.
                    statProvider.TakeDamagedOnFloor = statProvider.TakeDamagedOnFloor + 1;
                    // Only the applied whole points leave the accumulator; the fraction carries
                    // into later updates.
                    bounsHealth -= amountHealth;
                }
            }
        }

        public override void OnLevelStart(InstancedItem sourceItem)
        {
            bounsHealth = 0;
        }
        public override string Description()
        {
            string _description = description;
            if(isContinuousUpdatingHP && !isRecoveryHP)
            {
                _description = TranslationUtil.GetTermTranslationSafe("BEHAVIOR_ReduceHealth_UpdatedRoutine", _description);
                // {0} and {1} receive the drain and threshold percentages, e.g. "1%" and "50%".
                _description = _description.Replace("{0}", $"{percentHealth}%").Replace("{1}", $"{thresholdMaxHealth}%");
                isTranslate = true;
            }
            return _description;
        }
    }
}
