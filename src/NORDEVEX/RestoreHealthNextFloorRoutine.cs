/*
 * At the start of each level, heals the hero by the current value of a chosen power-up stat, then
 * offers a translated description naming that stat. Stat and actor services come from the shared
 * container rather than the routine's arguments.
 */
using UnityEngine;
using VContainer;

namespace NORDEVEX
{
	[CreateAssetMenu(menuName = "Database/Stage/RestoreHealthNextFloorRoutine")]
	public class RestoreHealthNextFloorRoutine : ItemBehaviorRoutine
	{
		public PowerUpStatID powerUpStatID;
		
		public override void OnLevelStart(InstancedItem sourceItem)
		{
			ICharacterStatProvider characterStatProvider = CoreLifetimeScope.SharedContainer.Resolve<ICharacterStatProvider>();
			ICharacterActor characterActor = CoreLifetimeScope.SharedContainer.Resolve<ICharacterActor>();

			// Negative stat values heal 0 instead of damaging.
			float amount = Mathf.Max(0f, characterStatProvider.CharacterStat.GetStatByID(powerUpStatID));
				
			// The heal is tagged as a holy relic source, with no sound and no floating number.
			characterActor.RestoreHealthpoint(amount, sfx: false, spawnNumberOnChanges: false, source: HealthRestorationSource.HolyRelic);
		}
		
		public override string Description()
		{
			var powerUp = TranslationUtil.GetTermTranslationSafe(I2TermsUtility.GetPowerup(powerUpStatID.ToString()));
			var testOut = TranslationUtil.GetTermTranslationSafe("BEHAVIOR_RestoreHealthNextFloor").Replace("{0}", powerUp);
			isTranslate = true;
			return testOut;
		}
	}
}
