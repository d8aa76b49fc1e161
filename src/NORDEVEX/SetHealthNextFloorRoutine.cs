/*
 * Item routine that, at the start of a level, applies ReduceHealthPoint with the configured value
 * only on the floor right after the item was acquired. It also builds a translated description
 * with that value inserted.
 */
using System;
using UnityEngine;
using VContainer;

namespace NORDEVEX {
	[CreateAssetMenu(menuName = "Database/Stage/SetHealthNextFloorRoutine")]
	public class SetHealthNextFloorRoutine : ItemBehaviorRoutine {
		public int targetHealth;

		public override void OnLevelStart(InstancedItem sourceItem) {
			var levelSpawner = CoreLifetimeScope.SharedContainer.Resolve<ILevelSpawner>();
			var currentFloor = levelSpawner.CurrentLevel;
			Debug.Log($"SetHealthNextFloorRoutine currentFloor {currentFloor} item {sourceItem.ItemData} itemAcquiredAtFloor {sourceItem.AcquiredAtFloor}");
			// The item fires exactly one floor after acquisition: acquired at floor 3, it fires on
			// floor 4 and on no other floor.
			if (currentFloor == sourceItem.AcquiredAtFloor + 1) {
				CoreLifetimeScope.SharedContainer.Resolve<ICharacterActor>().ReduceHealthPoint(targetHealth);
			}
		}

		public override string Description() {
			// {0} in the translated term is replaced by the raw integer, with no color markup.
			var tempString = TranslationUtil.GetTermTranslationSafe("BEHAVIOR_SetHealthNextFloor").Replace("{0}", targetHealth.ToString());
			isTranslate = true;
			return tempString;
		}
	}
}
