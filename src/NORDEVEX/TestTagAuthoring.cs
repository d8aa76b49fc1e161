/*
 * Marks the converted entity with an empty TestTag component. The struct carries no fields, so
 * only its presence on the entity means anything.
 */
using System;
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;

namespace NORDEVEX
{  
	[DisallowMultipleComponent]
	public class TestTagAuthoring : MonoBehaviour,IConvertGameObjectToEntity
	{
		
		public void Convert(Unity.Entities.Entity __entity, Unity.Entities.EntityManager __dstManager, GameObjectConversionSystem __conversionSystem)
		{
			var __componentData = new TestTag()
			{};
			__dstManager.AddComponentData(__entity, __componentData);
		}
	}
}
