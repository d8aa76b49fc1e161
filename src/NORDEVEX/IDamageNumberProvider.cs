/*
 * Contract for spawning floating numbers or text for health, nullified values, dodges and power-up
 * stats.
 */
using UnityEngine;
namespace NORDEVEX
{
	public interface IDamageNumberProvider 
	{
		void SpawnHealthNumber(float value);
		void SpawnNullifiedNumber(float value);
		void SpawnDodgedText();
		void SpawnPowerUpText(float value, PowerUpStatID powerUpStatID);
	}
}
