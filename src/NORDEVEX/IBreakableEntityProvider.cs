/*
 * Contract that picks a random breakable type and maps a type to its attract distance and prop ID.
 */
namespace NORDEVEX
{
	public interface IBreakableEntityProvider
	{
		BreakableEntityType GetRandomType();
		float GetAttractDistance(BreakableEntityType breakableEntityType);
		BreakablePropID GetBreakableEntityTypeData(BreakableEntityType breakableEntityType);
	}
}
