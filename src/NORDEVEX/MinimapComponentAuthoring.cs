/*
 * Copies an integer item id from the Inspector into a MinimapComponent on the converted entity.
 */
using System;
using UnityEngine;
using Unity.Entities;
using Unity.Mathematics;

namespace NORDEVEX
{
	[DisallowMultipleComponent]
	public class MinimapComponentAuthoring : MonoBehaviour
		, IConvertGameObjectToEntity
	{
		[Unity.Entities.RegisterBinding(typeof(MinimapComponent), "itemID")]
		public int itemID;

		public void Convert(Entity __entity, EntityManager __dstManager, GameObjectConversionSystem __conversionSystem)
		{
			// Starts from default, and itemID is the only field set before adding.
			MinimapComponent __temp = default;
			__temp.itemID = itemID;
			__dstManager.AddComponentData(__entity, __temp);
		}
	}
}
