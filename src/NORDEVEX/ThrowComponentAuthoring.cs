/*
 * Adds a ThrowComponent to the converted entity, holding a single float copied from the Inspector.
 * The explicit initializer of 0 gives the same starting value that default would.
 */
using System;
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;

namespace NORDEVEX
{  
	[DisallowMultipleComponent]
	public class ThrowComponentAuthoring : MonoBehaviour,IConvertGameObjectToEntity
	{
		[RegisterBinding(typeof(ThrowComponent), "Value")]
		public float Value = 0;
		
		public void Convert(Unity.Entities.Entity __entity, Unity.Entities.EntityManager __dstManager, GameObjectConversionSystem __conversionSystem)
		{
			var __componentData = new ThrowComponent()
			{Value = this.Value};
			__dstManager.AddComponentData(__entity, __componentData);
		}
	}
}
