/*
 * Map generator contract. StartSpawnMap takes a theme, a rule list, a trap config, room width and
 * length, the current level and the tile size, and ClearMap removes the result. The remaining
 * members expose the map transform and finalize data, and answer collision, position-clamping and
 * map-kind queries.
 */
using System;
using System.Collections.Generic;
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;

namespace NORDEVEX.DungeonGenerator
{
    public interface IMapGeneratorV2
    {
        void StartSpawnMap(ThemeType themeType, List<SetRule> setRule, TrapConfig trapConfig, int widthRoom, int lenghtRoom, int currentLevel, int tileSize);
        void ClearMap();

        Transform         MapTransform { get; }
        MainRoomFinalizeData FinalizeData { get; }

        /// <summary>
        /// Carries the created ECS Entity together with its PropData.
        /// </summary>
        event Action<Entity, PropData> OnEntityInitiated;

        bool IsColliderWithMap(Transform tf);
        Vector3 ClampPosition(Transform tf, Vector3 position, float4 mapLayout);

        bool IsLibraryWoodMap { get;  }
        bool IsLibraryBrickMap { get; }

        bool IsDefaultMap{ get;}


    }
}
