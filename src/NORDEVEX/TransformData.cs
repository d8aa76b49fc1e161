/*
 * Serializable placement settings: position and rotation offsets, scale, randomRotate, spawn and
 * avoidance flags, and a block shape with size.
 */
using UnityEngine;

namespace NORDEVEX
{
	[System.Serializable]
	public class TransformData
	{
		public bool instanEntityAndObj;
		public Vector3 offsetPosition = Vector3.zero;
		public Vector3 offsetRotate = Vector3.zero;
		public Vector3 scale = Vector3.one;
		public Vector3 randomRotate = Vector3.zero;
		
		public bool avoidInstanCorrupt;
		
		public bool enemyAvoid;
		public bool avoidSpawnEnemy;
		public BlockShape blockShape;
		public Vector3Int size = Vector3Int.one;
		
	}
}
