/*
 * Byte-backed trap ids 0 to 9, with SpikesA naming Spike4, 7.
 */
namespace NORDEVEX
{
	public enum TrapID : byte
	{
		Spikes,
		FireTrap,
		Gargoyle,
		Poison,
		FallingTrap,
		FallingTrap_Wood,
		DoubleWheelsTrap,
		Spike4,
		RockBreak,
		IcicleBreak,
		SpikesA = Spike4
	}
}
