/*
 * Stage routine that takes a percentage of maximum health away from the character's current
 * health.
 */
using UnityEngine;
using VContainer;

namespace NORDEVEX
{
    [CreateAssetMenu(menuName = "Database/Stage/ReduceHealthRoutine")]
    public class ReduceHealthPoint : NodeRoutine
    {
        public override void Do(float t1)
        {
            var characterStatProvider = CoreLifetimeScope.SharedContainer.Resolve<ICharacterStatProvider>();
            var characterActor = CoreLifetimeScope.SharedContainer.Resolve<ICharacterActor>();
            // t1 is a percentage: with MaxHealth 200 and t1 25 the change is 50, so health 120
            // becomes 70.
            var hpChange = characterStatProvider.MaxHealth * t1 / 100f;
            // ReduceHealthPoint sets health to its argument, so it is given what remains.
            characterActor.ReduceHealthPoint(characterStatProvider.Health - hpChange);
        }
    }
}
