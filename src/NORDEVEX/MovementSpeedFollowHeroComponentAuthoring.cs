/*
 * Copies a speed and three float3 vectors (start, end and direction) from the Inspector into a
 * MovementSpeedFollowHeroComponent on the converted entity. Each vector is bound per axis. Convert
 * copies all four fields unchanged and adds the component in one call.
 */
using System;
using UnityEngine;
using Unity.Entities;
using Unity.Mathematics;

namespace NORDEVEX
{
	[DisallowMultipleComponent]
	public class MovementSpeedFollowHeroComponentAuthoring : MonoBehaviour
		, IConvertGameObjectToEntity
	{
		[Unity.Entities.RegisterBinding(typeof(MovementSpeedFollowHeroComponent), "speed")]
		public float speed;
		/// <summary>
		/// start and end are copied as authored. Nothing here sets them from the GameObject's
		/// transform.
		/// </summary>
		[Unity.Entities.RegisterBinding(typeof(MovementSpeedFollowHeroComponent), "start.x", true)]
		[Unity.Entities.RegisterBinding(typeof(MovementSpeedFollowHeroComponent), "start.y", true)]
		[Unity.Entities.RegisterBinding(typeof(MovementSpeedFollowHeroComponent), "start.z", true)]
		public float3 start;
		[Unity.Entities.RegisterBinding(typeof(MovementSpeedFollowHeroComponent), "end.x", true)]
		[Unity.Entities.RegisterBinding(typeof(MovementSpeedFollowHeroComponent), "end.y", true)]
		[Unity.Entities.RegisterBinding(typeof(MovementSpeedFollowHeroComponent), "end.z", true)]
		public float3 end;
		/// <summary>
		/// direction is copied unchanged. It is not normalised, and it is not worked out from start
		/// and end here.
		/// </summary>
		[Unity.Entities.RegisterBinding(typeof(MovementSpeedFollowHeroComponent), "direction.x", true)]
		[Unity.Entities.RegisterBinding(typeof(MovementSpeedFollowHeroComponent), "direction.y", true)]
		[Unity.Entities.RegisterBinding(typeof(MovementSpeedFollowHeroComponent), "direction.z", true)]
		public float3 direction;

		public void Convert(Entity __entity, EntityManager __dstManager, GameObjectConversionSystem __conversionSystem)
		{
			// Filled from default, so component fields not set below are zero or false.
			MovementSpeedFollowHeroComponent __temp = default;
			__temp.speed = speed;
			__temp.start = start;
			__temp.end = end;
			__temp.direction = direction;
			// The fields are assigned in a different order from MovementSpeedComponentAuthoring.
			// Each still goes to the field of the same name.
			__dstManager.AddComponentData(__entity, __temp);
		}
	}
}
