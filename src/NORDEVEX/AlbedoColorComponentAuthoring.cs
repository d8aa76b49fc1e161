/*
 * Turns a GameObject's authored four-lane color into an AlbedoColorComponent on its converted
 * entity. Convert copies the Inspector value unchanged, and the single-instance attribute means
 * each GameObject has at most one such source.
 */
using System;
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;

namespace NORDEVEX
{  
	[DisallowMultipleComponent]
	public class AlbedoColorComponentAuthoring : MonoBehaviour,IConvertGameObjectToEntity
	{
		/// <summary>
		/// Each attribute ties one lane of Value to the same lane of the component's Value field,
		/// so all four lanes are bound.
		/// </summary>
		[RegisterBinding(typeof(AlbedoColorComponent), "Value.x",true)][RegisterBinding(typeof(AlbedoColorComponent), "Value.y",true)][RegisterBinding(typeof(AlbedoColorComponent), "Value.z",true)][RegisterBinding(typeof(AlbedoColorComponent), "Value.w",true)]
		public Unity.Mathematics.float4 Value = default;
		
		public void Convert(Unity.Entities.Entity __entity, Unity.Entities.EntityManager __dstManager, GameObjectConversionSystem __conversionSystem)
		{
			var __componentData = new AlbedoColorComponent()
			{Value = this.Value};
			__dstManager.AddComponentData(__entity, __componentData);
		}
	}
}
