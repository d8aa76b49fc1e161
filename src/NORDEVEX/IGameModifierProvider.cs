/*
 * Contract exposing the game modifier manager.
 */
using UnityEngine;

namespace NORDEVEX
{
    public interface IGameModifierProvider
	{
		GameModifierManager ModifierManager { get; }
	}
}
