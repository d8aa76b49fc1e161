/*
 * Declares the enemy spawning contract. It runs summon and spawn commands, where spawning returns
 * the created Entity, and loads spawn points and death counts from NativeLists. It also looks up
 * per-enemy speed and hit distance, exposes the avoid-position list and creates health bars as UI
 * Sliders.
 */
using System.Collections.Generic;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.UI;

namespace NORDEVEX
{
    public interface ISpawnerManager
    {
        void ExecuteSummonCommand(AbilityCommand summonCommand);

        /// <summary>
        /// This is the only spawn call that hands back an Entity.
        /// </summary>
        Entity ExecuteSpawnCommand(EnemyID enemyID, float3 position);
        void LoadTransformPoints(NativeList<float3> list);

        void UpdateCounting(NativeList<EnemyDeathData> deathCollector);

        float GetCurrentEnemySpeed(EnemyID enemyID);
        float GetEnemyHitDistance(EnemyID enemyID);

        List<PositionAvoidSpawnEnemy> PositionAvoidSpawnEnemy { get; }

        Slider CreateHealthBar();
    }
}
