/*
 * Contract for creating enemy entities. The two general SpawnEnemy overloads differ: one takes a
 * float3 stats modifier, the other an EnemyConfig plus a flag for marking. Shorter calls cover
 * bosses and elites. It also reports global speed, health and damage modifiers chosen by a boss
 * flag, and accepts elevator positions and a post-elevator reset.
 */
using Unity.Entities;
using Unity.Mathematics;

using UnityEngine;

namespace NORDEVEX
{
	public interface IEnemySpawner
	{
		Entity SpawnEnemy(EnemyID enemyID, bool isBoss, float cullChance, bool relocate,
			bool isStationary, float lifetime, bool isLevelBoss, float3 statsModifier);

		Entity SpawnEnemy(EnemyID enemyID, bool isBoss, float cullChance, bool relocate,
			bool isStationary, float lifetime, bool isLevelBoss, EnemyConfig enemyConfig, bool canMarkEnemy);
		Entity SpawnBossEnemy(EnemyID enemyID, bool keepAlive);
		Entity SpawnEliteEnemy(EnemyID enemyID, bool keepAlive);

		float GlobalSpeedModifier(bool isBoss);
		float GlobalHealthModifier(bool isBoss);
		float GlobalDamageModifier(bool isBoss);
		float GlobalChanceAttackSkillModifier { get; }
		
		void ResetWanderingBehaviourAfterElevator();

		void AddElevatorPosition(Vector3 position);
	}
}
