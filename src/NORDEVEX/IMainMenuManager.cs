/*
 * Contract for main menu visibility and game start, with an event carrying a bool.
 */
using System;

using UnityEngine;

namespace NORDEVEX
{
	public interface IMainMenuManager
	{
		bool IsShowMainMenu { get; }
		bool IsStartGame { get; }
		void StartGame();
		event Action<bool> eventShowMainMenu;
	}
}
