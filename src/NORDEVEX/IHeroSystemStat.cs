/*
 * Exposes attract distance, armor and damage reduction, plus settable dead and reviving flags.
 */
using UnityEngine;

namespace NORDEVEX
{
	public interface IHeroSystemStat
	{

		float AttractDistance { get; }
		bool IsHeroDead { get; set; }
		bool IsHeroReviving { get; set; }
		float Armor { get; }
		float DamageReduction { get; }
	}
}
