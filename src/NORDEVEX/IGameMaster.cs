/*
 * Contract for setting up the game and producing level data from a level number.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace NORDEVEX
{
	public interface IGameMaster
	{
		void Initialize();
		LevelData GenerateLevelData(int level);
	}
}
