/*
 * Rounds the parameter to a whole value, optionally flips its sign, and adds it as a permanent
 * boost to one stat from availablePowerUps. It then flickers that stat in the inventory display
 * when the stat has a name and is listed. Services are resolved from the shared container on every
 * call.
 */
using System.Collections.Generic;
using UnityEngine;
using VContainer;

namespace NORDEVEX
{
    /// <summary>
    /// Adds one permanent boost to a stat picked at random from availablePowerUps.
    /// </summary>
    [CreateAssetMenu(menuName = "Database/Stage/StatIncreaseRoutine")]
    public class StatIncreaseRoutine : NodeRoutine
    {
        public List<PowerUpStatID> availablePowerUps;
        public bool isNegative;

        public override void Do(float t1)
        {
            // Mathf.RoundToInt rounds halves to even, so 2.5 gives 2 and 3.5 gives 4.
            var powerup = new Powerup
            {
                powerupStatID = availablePowerUps.Pick(),
                value = Mathf.RoundToInt(t1)
            };

            // Negation follows rounding, so 2.6 with isNegative gives -3.
            if (isNegative)
            {
                powerup.value *= -1;
            }

            Debug.Log($"StatIncreaseRoutine..." +
                      $"{powerup}");
            
            var characterActor = CoreLifetimeScope.SharedContainer.Resolve<ICharacterActor>();
            characterActor.AddPermanentPowerUp(powerup);
            var characterStat = CoreLifetimeScope.SharedContainer.Resolve<ICharacterStatProvider>();
            var inventoryManager = CoreLifetimeScope.SharedContainer.Resolve<IInventoryManager>();
            var stat = characterStat.CharacterStat;
            var listStats = stat.GetListStat();
            var powerupName = stat.GetStatNameByID(powerup.powerupStatID);
            // Flickers only stats that have a name and appear in the displayed stat list.
            if (powerupName != null && listStats.Contains(powerupName))
            {
                inventoryManager.SetStatFlicker(powerupName);
            }
        }

        public override List<PowerUpStatID> AffectingStats => availablePowerUps;
    }
}
