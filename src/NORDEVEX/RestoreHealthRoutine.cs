/*
 * Stage routine that heals the character by a fraction of maximum health and flickers the
 * current-health stat in the inventory.
 */
using UnityEngine;
using VContainer;

namespace NORDEVEX
{
    [CreateAssetMenu(menuName = "Database/Stage/RestoreHealthRoutine")]
    public class RestoreHealthRoutine : NodeRoutine
    {
        public override string FormatDescriptionValue(float val)
        {
            // The value is a fraction shown as a whole percentage, so 0.25 displays as "25".
            return (val * 100).ToString("F0");
        }

        public override void Do(float t)
        {
            var characterStatProvider = CoreLifetimeScope.SharedContainer.Resolve<ICharacterStatProvider>();
            var characterActor = CoreLifetimeScope.SharedContainer.Resolve<ICharacterActor>();
            var inventoryManager = CoreLifetimeScope.SharedContainer.Resolve<IInventoryManager>();
            // Here t is a fraction, not a percentage: MaxHealth 200 and t 0.3 restore 60.
            var restoreHpChange = characterStatProvider.MaxHealth * t;
            characterActor.RestoreHealthpoint(restoreHpChange, false, false, HealthRestorationSource.HealStation, true);
            inventoryManager.SetStatFlicker("currentHealth");
        }
    }
}
