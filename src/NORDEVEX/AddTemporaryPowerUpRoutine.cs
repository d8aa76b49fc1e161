/*
 * Stage routine that gives the character a temporary power-up on the configured stat, using the
 * routine's argument as its value.
 */
using System.Collections.Generic;
using UnityEngine;
using VContainer;

namespace NORDEVEX
{
    [CreateAssetMenu(menuName = "Database/Stage/AddTemporaryPowerUpRoutine")]
    public class AddTemporaryPowerUpRoutine : NodeRoutine
    {
        /// <summary>
        /// Passed as the duration argument; the character actor decides its unit.
        /// </summary>
        public int duration = 1;

        public PowerUpStatID powerupStatID = PowerUpStatID.MaxHealthBouns;

        public override void Do(float t)
        {
            var characterActor = CoreLifetimeScope.SharedContainer.Resolve<ICharacterActor>();
            var powerup = new Powerup
            {
                powerupStatID = powerupStatID,
                value = t
            };
            characterActor.AddTemporaryPowerUp(powerup, duration: duration);
        }

        /// <summary>
        /// Reports the configured stat, so it follows whatever powerupStatID the asset holds.
        /// </summary>
        public override List<PowerUpStatID> AffectingStats =>
            new List<PowerUpStatID>
            {
                powerupStatID
            };
    }
}
