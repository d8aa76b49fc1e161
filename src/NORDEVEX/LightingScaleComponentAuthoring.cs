/*
 * Copies one float from the Inspector into a LightingScaleComponent on the converted entity.
 */
using System;
using UnityEngine;
using Unity.Entities;
using Unity.Mathematics;

namespace NORDEVEX
{
	[DisallowMultipleComponent]
	public class LightingScaleComponentAuthoring : MonoBehaviour
		, IConvertGameObjectToEntity
	{
		[Unity.Entities.RegisterBinding(typeof(LightingScaleComponent), "Value")]
		public float Value;

		public void Convert(Entity __entity, EntityManager __dstManager, GameObjectConversionSystem __conversionSystem)
		{
			// Starts from default, and Value is the only field set before the component is added.
			LightingScaleComponent __temp = default;
			__temp.Value = Value;
			__dstManager.AddComponentData(__entity, __temp);
		}
	}
}
