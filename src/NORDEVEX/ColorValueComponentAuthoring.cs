/*
 * Turns a GameObject's authored four-lane value into a ColorValueComponent on its converted
 * entity. Convert copies it unchanged, and only one of these can sit on a GameObject.
 */
using System;
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;

namespace NORDEVEX
{  
	[DisallowMultipleComponent]
	public class ColorValueComponentAuthoring : MonoBehaviour,IConvertGameObjectToEntity
	{
		/// <summary>
		/// Each attribute names its own lane in its path string, so listing them as x, w, z, y
		/// still pairs every lane with the lane of the same name.
		/// </summary>
		[RegisterBinding(typeof(ColorValueComponent), "Value.x",true)][RegisterBinding(typeof(ColorValueComponent), "Value.w",true)][RegisterBinding(typeof(ColorValueComponent), "Value.z",true)][RegisterBinding(typeof(ColorValueComponent), "Value.y",true)]
		public Unity.Mathematics.float4 Value = default;
		
		public void Convert(Unity.Entities.Entity __entity, Unity.Entities.EntityManager __dstManager, GameObjectConversionSystem __conversionSystem)
		{
			var __componentData = new ColorValueComponent()
			{Value = this.Value};
			__dstManager.AddComponentData(__entity, __componentData);
		}
	}
}
