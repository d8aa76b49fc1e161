/*
 * Scaling helper state: a changeable flag, Y position, current Z scale, initial distance and a
 * target position.
 */
using Unity.Entities;
using Unity.Mathematics;

namespace NORDEVEX
{
	public struct HybridScaleVectorHelper : IComponentData
	{
		#region Public Fields

        public bool   changable;
        public float  posY;
        public float  currentScaleZ;
        public float  distanceInitial;

        public float3 targetPosition;

        #endregion
    }
}
