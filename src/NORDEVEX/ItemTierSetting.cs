/*
 * Tier limits for an item: either one fixed tier or a lower bound on its tier.
 */
using System;
using UnityEngine;

namespace NORDEVEX
{
	[Serializable]
	public struct ItemTierSetting
	{
		public bool fixedTierItem;
		public bool hasMinimumTier;
		[SerializeField] public ItemRarity fixedTier;
		[SerializeField] public ItemRarity mininumTier;

		public bool IsTierAllowed(ItemRarity targetRarity)
		{
			// The fixed tier is checked first. With fixed Tier3 and a minimum of Tier2, only Tier3
			// passes.
			if (fixedTierItem && targetRarity != fixedTier)
				return false;

			if (hasMinimumTier && targetRarity < mininumTier)
				return false;

			return true;
		}

		public ItemRarity MinimumValidRarity()
		{
			if (fixedTierItem)
				return fixedTier;

			if (hasMinimumTier)
				return mininumTier;

			// Tier1 is returned when there is neither a fixed tier nor a minimum tier.
			return ItemRarity.Tier1;
		}
	}
}
