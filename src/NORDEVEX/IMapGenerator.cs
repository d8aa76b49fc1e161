/*
 * Contract that builds a map from level data under a transform and clears it. It takes a handler
 * through SetHandler and exposes rooms keyed by GameObject and instanced pieces by key. It also
 * returns an elevator key and main floor objects with a transform map through out parameters, and
 * has an entity-initiated event.
 */
using System;
using System.Collections.Generic;

using Unity.Entities;

using UnityEngine;

namespace NORDEVEX
{
    public interface IMapGenerator
    {
        void GenerateMap(LevelData levelData, Transform mapTransform);
		void ClearMap(Transform mapTransform);

		Dictionary<GameObject, RoomData> RoomsDataDict { get; }
		GameObject MainMapObject { get; }

        void SetHandler(IMapGeneratorHandler handler);
        GameObject GetInstancedPieceData(PieceKey pieceKey);
		event Action<Entity, FloorPiece> OnEntityInitiated;
        bool GetElevatorKey(out Vector3 elevatorKey);
        List<PieceKey> GetMainFloorObjects(out Dictionary<PieceKey, Transform> transformMap);
	}
}
