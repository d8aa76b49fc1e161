/*
 * Copies timing and endpoint settings from the Inspector into a MovementDurationComponent on the
 * converted entity. current, duration and timeSpeed are scalars bound by name, and start and end
 * are float3 values bound per axis. Convert copies each field as authored and adds the component
 * in one call.
 */
using System;
using UnityEngine;
using Unity.Entities;
using Unity.Mathematics;

namespace NORDEVEX
{
	[DisallowMultipleComponent]
	public class MovementDurationComponentAuthoring : MonoBehaviour
		, IConvertGameObjectToEntity
	{
		/// <summary>
		/// current, duration and timeSpeed are copied as authored. Nothing here limits current to
		/// the range 0 to duration, or rejects a zero duration.
		/// </summary>
		[Unity.Entities.RegisterBinding(typeof(MovementDurationComponent), "current")]
		public float current;
		[Unity.Entities.RegisterBinding(typeof(MovementDurationComponent), "duration")]
		public float duration;
		[Unity.Entities.RegisterBinding(typeof(MovementDurationComponent), "timeSpeed")]
		public float timeSpeed;
		/// <summary>
		/// start and end are whatever the Inspector holds. Convert does not take either from the
		/// GameObject's transform.
		/// </summary>
		[Unity.Entities.RegisterBinding(typeof(MovementDurationComponent), "start.x", true)]
		[Unity.Entities.RegisterBinding(typeof(MovementDurationComponent), "start.y", true)]
		[Unity.Entities.RegisterBinding(typeof(MovementDurationComponent), "start.z", true)]
		public float3 start;
		[Unity.Entities.RegisterBinding(typeof(MovementDurationComponent), "end.x", true)]
		[Unity.Entities.RegisterBinding(typeof(MovementDurationComponent), "end.y", true)]
		[Unity.Entities.RegisterBinding(typeof(MovementDurationComponent), "end.z", true)]
		public float3 end;

		public void Convert(Entity __entity, EntityManager __dstManager, GameObjectConversionSystem __conversionSystem)
		{
			// Built from default, so component fields not set below are zero or false.
			MovementDurationComponent __temp = default;
			__temp.current = current;
			__temp.duration = duration;
			__temp.timeSpeed = timeSpeed;
			__temp.start = start;
			__temp.end = end;
			__dstManager.AddComponentData(__entity, __temp);
		}
	}
}
