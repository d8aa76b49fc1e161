/*
 * Contract for spawning chests, either at a position and rotation or as a count in the main room
 * within a Vector4 layout. It also tracks chest data per entity and a settable chest count.
 * AddPositionToAvoidCorrupt takes a position and radius, and CanSpawn tests one and returns a
 * position through its out parameter. OnChestSpawned passes the new entity.
 */
using System;
using System.Collections.Generic;

using Unity.Entities;
using Unity.Mathematics;

using UnityEngine;

namespace NORDEVEX
{
	public interface IChestSpawner
	{
		List<PositionHadPlacedProp> PositionCantSpawn { get; }
		void SpawnChest(Vector3 position, Quaternion rotation);
		void SpawnChestInMainRoom(int numbers, Vector4 mapLayout, GameObject key = null);
		Dictionary<Entity, ChestData> ChestData { get; }
		int CurrentNumberChest { get; set; }
		void HandleOnClearMap();
		void AddPositionToAvoidCorrupt(Vector3 position, float radius, string name = " ");
		bool CanSpawn(Vector3 position, float radius, out Vector3 corruptPosition);
		event Action<Entity> OnChestSpawned;
	}
}
