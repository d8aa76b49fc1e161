/*
 * Copies a target position and a disable flag from the Inspector into a LightingFollow component
 * on the converted entity. The target is bound per axis.
 */
using System;
using UnityEngine;
using Unity.Entities;
using Unity.Mathematics;

namespace NORDEVEX
{
	[DisallowMultipleComponent]
	public class LightingFollowAuthoring : MonoBehaviour
		, IConvertGameObjectToEntity
	{
		[Unity.Entities.RegisterBinding(typeof(LightingFollow), "target.x", true)]
		[Unity.Entities.RegisterBinding(typeof(LightingFollow), "target.y", true)]
		[Unity.Entities.RegisterBinding(typeof(LightingFollow), "target.z", true)]
		public float3 target;
		[Unity.Entities.RegisterBinding(typeof(LightingFollow), "disable")]
		public bool disable;

		public void Convert(Entity __entity, EntityManager __dstManager, GameObjectConversionSystem __conversionSystem)
		{
			// Filled from default, so only target and disable take authored values.
			LightingFollow __temp = default;
			__temp.target = target;
			__temp.disable = disable;
			__dstManager.AddComponentData(__entity, __temp);
		}
	}
}
