/*
 * Copies a position and rotation from the Inspector into a FollowableComponent on the converted
 * entity. Each float3 axis gets its own binding, so position.x, .y and .z are tracked one by one,
 * while the rotation is bound as a whole.
 */
using System;
using UnityEngine;
using Unity.Entities;
using Unity.Mathematics;

namespace NORDEVEX
{
	[DisallowMultipleComponent]
	public class FollowableComponentAuthoring : MonoBehaviour
		, IConvertGameObjectToEntity
	{
		[Unity.Entities.RegisterBinding(typeof(FollowableComponent), "position.x", true)]
		[Unity.Entities.RegisterBinding(typeof(FollowableComponent), "position.y", true)]
		[Unity.Entities.RegisterBinding(typeof(FollowableComponent), "position.z", true)]
		public float3 position;
		[Unity.Entities.RegisterBinding(typeof(FollowableComponent), "rotation")]
		public quaternion rotation;

		public void Convert(Entity __entity, EntityManager __dstManager, GameObjectConversionSystem __conversionSystem)
		{
			// The struct is filled from default, so the entity gets exactly the authored position
			// and rotation and nothing else.
			FollowableComponent __temp = default;
			__temp.position = position;
			__temp.rotation = rotation;
			__dstManager.AddComponentData(__entity, __temp);
		}
	}
}
