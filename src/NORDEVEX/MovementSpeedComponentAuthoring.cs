/*
 * Copies a speed, a direction, an end point and an auto-destroy flag from the Inspector into a
 * MovementSpeedComponent on the converted entity. The two float3 fields are bound per axis.
 * Convert copies all four fields unchanged and adds the component.
 */
using System;
using UnityEngine;
using Unity.Entities;
using Unity.Mathematics;

namespace NORDEVEX
{
	[DisallowMultipleComponent]
	public class MovementSpeedComponentAuthoring : MonoBehaviour
		, IConvertGameObjectToEntity
	{
		[Unity.Entities.RegisterBinding(typeof(MovementSpeedComponent), "speed")]
		public float speed;
		/// <summary>
		/// direction is copied exactly as typed. Convert does not normalise it, so its length
		/// reaches the component unchanged.
		/// </summary>
		[Unity.Entities.RegisterBinding(typeof(MovementSpeedComponent), "direction.x", true)]
		[Unity.Entities.RegisterBinding(typeof(MovementSpeedComponent), "direction.y", true)]
		[Unity.Entities.RegisterBinding(typeof(MovementSpeedComponent), "direction.z", true)]
		public float3 direction;
		/// <summary>
		/// end is an authored position, copied as-is and not read from any transform.
		/// </summary>
		[Unity.Entities.RegisterBinding(typeof(MovementSpeedComponent), "end.x", true)]
		[Unity.Entities.RegisterBinding(typeof(MovementSpeedComponent), "end.y", true)]
		[Unity.Entities.RegisterBinding(typeof(MovementSpeedComponent), "end.z", true)]
		public float3 end;
		[Unity.Entities.RegisterBinding(typeof(MovementSpeedComponent), "autoDestroy")]
		public bool autoDestroy;

		public void Convert(Entity __entity, EntityManager __dstManager, GameObjectConversionSystem __conversionSystem)
		{
			// default leaves any component field not assigned below at zero or false.
			MovementSpeedComponent __temp = default;
			__temp.speed = speed;
			__temp.direction = direction;
			__temp.end = end;
			__temp.autoDestroy = autoDestroy;
			__dstManager.AddComponentData(__entity, __temp);
		}
	}
}
