/*
 * Stage routine that permanently changes two different character stats drawn from a configured
 * list and favors the stat that is currently highest. Do reads each listed stat's current value
 * and ranks the stats. It rolls the first stat from a chance table and picks the second from the
 * remaining entries. Each value is rolled from its own inclusive range and may be negated by its
 * flag. Both power-ups are then applied, and any stat shown in the stat list flickers in the
 * inventory.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using VContainer;

namespace NORDEVEX
{
    [CreateAssetMenu(menuName = "Database/Stage/DoubleStatIncreaseRoutine")]
    public class DoubleStatIncreaseRoutine : NodeRoutine
    {
        public List<PowerUpStatID> availablePowerUps;
        public int highestStatChance;

        public Vector2Int valueRange1;

        public Vector2Int valueRange2;
        
        public bool negateValue1;

        public bool negateValue2;
        
        public override string Description(ParameterizedRoutine param, string text, string textPlural = null)
        {
            // Fills {0} and {1} with the two ranges as "x-y", so a range of (2,5) reads "2-5".
            return text
                .Replace("{0}", $"{valueRange1.x}-{valueRange1.y}")
                .Replace("{1}", $"{valueRange2.x}-{valueRange2.y}");
        }

        public override void Do(float t1)
        {
            var characterStatProvider = CoreLifetimeScope.SharedContainer.Resolve<ICharacterStatProvider>();
            var inventoryManager = CoreLifetimeScope.SharedContainer.Resolve<IInventoryManager>();
            var items = new List<Tuple<PowerUpStatID, float>>();
            // A copy, so removing the first pick below leaves the asset's availablePowerUps list
            // untouched.
            var availableItems = new List<PowerUpStatID>(availablePowerUps);
            foreach (var availablePowerUp in availablePowerUps)
            {
                var stat = characterStatProvider.CharacterStat.GetStatByID(availablePowerUp);
                items.Add(new Tuple<PowerUpStatID, float>(availablePowerUp, stat));
            }

            // Sorts by current stat value, largest first, so index 0 is the highest stat.
            items.Sort((x, y) => y.Item2.CompareTo(x.Item2));

            var table = new ChancefTable<PowerUpStatID>();
            for (var index = 0; index < items.Count; index++)
            {
                // The top stat gets highestStatChance and every other stat gets half the remainder
                // by integer division. With 50 and three stats that is 50, 25, 25; with 45 each
                // other stat gets 27.
                table.AddRange(index == 0 ? highestStatChance : (100 - highestStatChance) / 2,
                        items[index].Item1);
            }
            
            var firstPowerup = table.RollWithinMaxRange(URandom.CreateSeeded());

            var power1 = new Powerup
            {
                powerupStatID = firstPowerup,
                value = UnityEngine.Random.Range(valueRange1.x, valueRange1.y + 1)
            };

            // Remove drops a single occurrence, so the second power-up lands on a different stat
            // unless the list holds duplicates.
            availableItems.Remove(firstPowerup);

            var power2 = new Powerup
            {
                powerupStatID = availableItems.Pick(),
                value = UnityEngine.Random.Range(valueRange2.x, valueRange2.y + 1)
            };

            if (negateValue1)
            {
                power1.value *= -1;
            }

            if (negateValue2)
            {
                power2.value *= -1;
            }

            Debug.Log($"DoubleStatIncreaseRoutine..." +
                      $"{power1}" +
                      $" power2 " +
                      $"{power2}");
            
            var characterActor = CoreLifetimeScope.SharedContainer.Resolve<ICharacterActor>();
            characterActor.AddPermanentPowerUp(power1);
            characterActor.AddPermanentPowerUp(power2);
            
            var characterStat = characterStatProvider.CharacterStat;
            var listStats = characterStat.GetListStat();
            var powerupName1 = characterStat.GetStatNameByID(power1.powerupStatID);
            var powerupName2 = characterStat.GetStatNameByID(power2.powerupStatID);
            // A stat flickers in the inventory only when its name appears in the character's stat
            // list.
            if (powerupName1 != null && listStats.Contains(powerupName1))
            {
                inventoryManager.SetStatFlicker(powerupName1);
            }

            if (powerupName2 != null && listStats.Contains(powerupName2))
            {
                inventoryManager.SetStatFlicker(powerupName2);
            }
        }

        public override List<PowerUpStatID> AffectingStats => availablePowerUps;
    }
}
