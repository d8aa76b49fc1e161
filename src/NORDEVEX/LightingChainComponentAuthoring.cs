/*
 * Adds a LightingChainComponent with default values to the converted entity. The component takes
 * no settings from the Inspector.
 */
using System;
using UnityEngine;
using Unity.Entities;
using Unity.Mathematics;

namespace NORDEVEX
{
	[DisallowMultipleComponent]
	public class LightingChainComponentAuthoring : MonoBehaviour
		, IConvertGameObjectToEntity
	{
		public void Convert(Entity __entity, EntityManager __dstManager, GameObjectConversionSystem __conversionSystem)
		{
			// With no authored fields, a new component carries only its default values.
			__dstManager.AddComponentData(__entity, new LightingChainComponent());
		}
	}
}
