/*
 * Declares prop spawning for a level from a float4 map layout and a room size. It also clears
 * props, registers avoid zones and adds IMapGeneratorHandler instances.
 */
using UnityEngine;

namespace NORDEVEX
{
    public interface ISpawnPropManager
    {
        void SpawnPropRandomInMap(int level, Unity.Mathematics.float4 mapLayout, Vector2 roomSize);
        void ClearProp();

        /// <summary>
        /// propName defaults to a single space, not an empty string.
        /// </summary>
        void AddPositionToAvoidCorrupt(Vector3 position, float radius, string propName = " ");
        void AddHandler(IMapGeneratorHandler handler);
    }
}
