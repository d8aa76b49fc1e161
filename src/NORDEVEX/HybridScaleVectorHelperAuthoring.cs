/*
 * Copies a change flag, a y position, a z scale, an initial distance and a target position into a
 * HybridScaleVectorHelper on the converted entity. The scalars are bound by name and the float3
 * target per axis. Convert copies each field as authored and adds the component in one call.
 */
using System;
using UnityEngine;
using Unity.Entities;
using Unity.Mathematics;

namespace NORDEVEX
{
	[DisallowMultipleComponent]
	public class HybridScaleVectorHelperAuthoring : MonoBehaviour
		, IConvertGameObjectToEntity
	{
		[Unity.Entities.RegisterBinding(typeof(HybridScaleVectorHelper), "changable")]
		public bool changable;
		[Unity.Entities.RegisterBinding(typeof(HybridScaleVectorHelper), "posY")]
		public float posY;
		[Unity.Entities.RegisterBinding(typeof(HybridScaleVectorHelper), "currentScaleZ")]
		public float currentScaleZ;
		[Unity.Entities.RegisterBinding(typeof(HybridScaleVectorHelper), "distanceInitial")]
		public float distanceInitial;
		/// <summary>
		/// Each axis of targetPosition has its own binding, so x, y and z map to targetPosition.x,
		/// .y and .z on the component.
		/// </summary>
		[Unity.Entities.RegisterBinding(typeof(HybridScaleVectorHelper), "targetPosition.x", true)]
		[Unity.Entities.RegisterBinding(typeof(HybridScaleVectorHelper), "targetPosition.y", true)]
		[Unity.Entities.RegisterBinding(typeof(HybridScaleVectorHelper), "targetPosition.z", true)]
		public float3 targetPosition;

		public void Convert(Entity __entity, EntityManager __dstManager, GameObjectConversionSystem __conversionSystem)
		{
			// Filled from default, so component fields not set below are zero or false on the
			// entity.
			HybridScaleVectorHelper __temp = default;
			__temp.changable = changable;
			__temp.posY = posY;
			__temp.currentScaleZ = currentScaleZ;
			// distanceInitial is copied as authored. Nothing here works it out from posY,
			// targetPosition or the entity's transform.
			__temp.distanceInitial = distanceInitial;
			__temp.targetPosition = targetPosition;
			__dstManager.AddComponentData(__entity, __temp);
		}
	}
}
