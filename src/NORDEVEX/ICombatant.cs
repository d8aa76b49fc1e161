/*
 * Contract for anything with health and energy that takes damage or restores health.
 */
namespace NORDEVEX
{
	public interface ICombatant
	{
		void TakeDamage(float amount);
		void RestoreHealth(float amount);

		float Health { get; }
		float MaxHealth { get; }

		float Energy { get; }
		float MaxEnergy { get; }
	}
}
