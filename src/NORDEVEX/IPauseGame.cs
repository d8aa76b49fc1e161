/*
 * Contract for pausing and unpausing with matching events, a settable timescale multiplier and a
 * back-key flag.
 */
using System;

namespace NORDEVEX
{
	public interface IPauseGame
	{
		void PauseGame();
		void UnpauseGame();
		float TimescaleMultiplier { get; set; }
		bool UsingKeyBack { get; }
		
		event Action OnPauseGame;
		event Action OnUnpauseGame;
	}
}
