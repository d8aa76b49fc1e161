/*
 * Contract exposing the current difficulty modifier data as a read-only property.
 */
namespace NORDEVEX
{
	public interface IDifficultyModifierProvider
	{
		DifficultyModifierData CurrentDifficultyModifier { get; }
	}
}
