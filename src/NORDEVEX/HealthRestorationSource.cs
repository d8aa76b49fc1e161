/*
 * Gives restoration sources integer codes. FromLifeSteal and FromHealthRegenerationBonus alias
 * LifeSteal (1) and Regen (0), so they compare equal to those members.
 */
namespace NORDEVEX
{
	public enum HealthRestorationSource
	{
		Regen = 0,
		LifeSteal = 1,
		Pickup = 2,
		Item = 3,
		HealthGain = 4,

		TotalCount = 5,
		FromHpPotion = 6,
		FromOut = 7,
		LifeStealPassive = 8,
		Normal = 9,
		HolyRelic = 10,
		HealStation = 11,
		MovementDevice = 12,
		FromLifeSteal = LifeSteal,
		FromHealthRegenerationBonus = Regen,
	}
}
