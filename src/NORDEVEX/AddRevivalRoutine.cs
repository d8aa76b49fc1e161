/*
 * Stage routine that grants revivals to the shared character actor and reports Revival as its
 * affected stat.
 */
using System.Collections.Generic;
using UnityEngine;
using VContainer;

namespace NORDEVEX
{
    [CreateAssetMenu(menuName = "Database/Stage/AddRevivalRoutine")]
    public class AddRevivalRoutine : NodeRoutine
    {
        public override void Do(float t1)
        {
            var characterActor = CoreLifetimeScope.SharedContainer.Resolve<ICharacterActor>();
            // Flooring means 2.7 grants 2 revivals.
            characterActor.AddRevival(Mathf.FloorToInt(t1));
        }

        public override List<PowerUpStatID> AffectingStats => new List<PowerUpStatID>
        {
            PowerUpStatID.Revival
        };
    }
}
