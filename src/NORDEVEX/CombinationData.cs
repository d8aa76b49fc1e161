/*
 * Serializable rules decide which inventory items a combination applies to and which effects it
 * brings: static item power-ups, dynamic resolvers, powerups, per-floor effects and optional
 * tiered adjacent bonuses. CombinationData holds the rule list plus tiered adjacent bonus lists
 * that point back into it by index.
 */
using NORDEVEX.FSM;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
	[Serializable]
	public class CombinationRule
	{
		public GridMatchingMask mask;
		public bool negate;
		public CombinationEffectType effectType;
		public List<CombinationTarget> targets;
		public List<CombinationTarget> exclusiveTargets;

		// For Item
		public bool modifyWeapons = false;
		public List<ItemPowerUp> itemPowerUps;	// Static Resolver
		public List<DynamicPowerUpResolver> itemDynamicPowerUps;	// Dynamic Resolver
		// For Powerup
		public List<Powerup> powerUps;
		public EffectEveryFloorType effectEveryFloor;
		public bool useTieredAdjacentBonus = false;

		/// <summary>
		/// Exclusions are checked before targets, so an excluded item never matches, even when a
		/// target of type All would accept it. Otherwise the first target that names the item's
		/// data, a tag it has, or All gives true. Example: exclusive tag "Fire" plus target All
		/// rejects every Fire item and accepts the rest.
		/// </summary>
		public bool Match(InstancedItem instancedItem)
		{
			if (exclusiveTargets != null && exclusiveTargets.Count > 0)
			{
				foreach (CombinationTarget exclusiveTarget in exclusiveTargets)
				{
					if (exclusiveTarget.targetType == CombinationTarget.TargetType.Item && exclusiveTarget.item == instancedItem.ItemData)
					{
						return false;
					}
					else if (exclusiveTarget.targetType == CombinationTarget.TargetType.Tag && exclusiveTarget.tag != null && instancedItem.ItemData.HasTag(exclusiveTarget.tag))
					{
						return false;
					}
					else if (exclusiveTarget.targetType == CombinationTarget.TargetType.All) // Combination is not applicable for any targets
					{
						return false;
					}
				}
			}
			foreach (CombinationTarget target in targets)
			{
				if (target.targetType == CombinationTarget.TargetType.Item && target.item == instancedItem.ItemData)
				{
					return true;
				}
				else if (target.targetType == CombinationTarget.TargetType.Tag && target.tag != null && instancedItem.ItemData.HasTag(target.tag))
				{
					return true;
				}
				else if (target.targetType == CombinationTarget.TargetType.All) // Combination is applicable to any item
				{
					return true;
				}
			}
			return false; // current item selected doesnt meet the applicable conditions
		}
    }

	[Serializable]
	public class TieredAdjacentBonusList
	{
		/// <summary>
		/// Position in the rules list that these bonuses belong to.
		/// </summary>
		public int ruleIndex;

		public List<TieredAdjacentBonus> bonuses;
	}

	[Serializable]
	public class CombinationData
	{
		[SerializeField]
		public List<CombinationRule> rules;

		[SerializeField]
		public List<TieredAdjacentBonusList> adjacentBonuses;
	}
}
