/*
 * Contract for breakable props addressed by ECS entities. It covers spawning broken props, dust,
 * force and distortion, bomb pulsing and explosions, loot rays, and a clear-map hook. The enemy
 * and hero damage overrides for bomb explosions are nullable and default to null.
 */
using Unity.Entities;
using Unity.Mathematics;

namespace NORDEVEX
{
	public interface IBreakablePropManager
	{
		void SpawnBreakProp(Entity propEntity);
		void ClearBreakProp(Entity propEntity);
		void SetPropDistortion(Entity propEntity);
		void SpawnDust(Entity propEntity);
		void AddForce(Entity propEntity);
		int GetNumberGold { get; }
		float2 BombScatterRadiusRange { get; }
		void SetupItemBombPulsating(Entity bombEntity);
		void SetupItemBombExplosion(Entity propEntity, EntityPropID piecesId, float? customEnemyDamage = null, float? customHeroDamage = null);
		void SpawnBombExplosionVFX(float3 position);
		void SpawnLootRay(Entity propEntity, float3 spawnPosition, BreakableEntityType pickUpType);
		
		void HandleOnClearMap();
		void HandleBarrelBroken(float3 position);
	}
}
