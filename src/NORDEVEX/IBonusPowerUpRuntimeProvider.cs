/*
 * Contract for runtime power-up bonuses: a resolver map keyed by item instance, a table update
 * whose rebuild flag and item collection default to false and null, a clear, and a per-stat
 * lookup.
 */
using System.Collections.Generic;

namespace NORDEVEX
{
    public interface IBonusPowerUpRuntimeProvider
	{
        Dictionary<InstancedItem, DynamicPowerUpResolver> DynamicResolverRunTime { get; }

		void UpdateBonusTable(CharacterData characterData, CharacterStat characterStat, bool rebuildStat = false, IItemCollection itemCollection = null);
		void ClearPowerUpBonus(CharacterStat characterStat);
        float GetBonusPowerUpRunTime(PowerUpStatID powerUpStatID, bool containPerk);

    }
}
