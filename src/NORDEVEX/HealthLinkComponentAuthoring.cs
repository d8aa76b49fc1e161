/*
 * Copies a link id and two health values from the Inspector into a HealthLinkComponent on the
 * converted entity.
 */
using System;
using UnityEngine;
using Unity.Entities;
using Unity.Mathematics;

namespace NORDEVEX
{
	[DisallowMultipleComponent]
	public class HealthLinkComponentAuthoring : MonoBehaviour
		, IConvertGameObjectToEntity
	{
		[Unity.Entities.RegisterBinding(typeof(HealthLinkComponent), "linkID")]
		public int linkID;
		[Unity.Entities.RegisterBinding(typeof(HealthLinkComponent), "health")]
		public float health;
		[Unity.Entities.RegisterBinding(typeof(HealthLinkComponent), "totalHealth")]
		public float totalHealth;

		/// <summary>
		/// health and totalHealth are copied independently. Nothing here keeps health between zero
		/// and totalHealth.
		/// </summary>
		public void Convert(Entity __entity, EntityManager __dstManager, GameObjectConversionSystem __conversionSystem)
		{
			HealthLinkComponent __temp = default;
			__temp.linkID = linkID;
			__temp.health = health;
			__temp.totalHealth = totalHealth;
			__dstManager.AddComponentData(__entity, __temp);
		}
	}
}
