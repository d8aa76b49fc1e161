/*
 * Adds a StatusIndicatorComponent to the converted entity and copies its isCleaning flag and timer
 * straight from the Inspector. With nothing authored, these are false and 0.
 */
using System;
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;

namespace NORDEVEX
{  
	[DisallowMultipleComponent]
	public class StatusIndicatorComponentAuthoring : MonoBehaviour,IConvertGameObjectToEntity
	{
		[RegisterBinding(typeof(StatusIndicatorComponent), "isCleaning")]
		public bool isCleaning = default;
		[RegisterBinding(typeof(StatusIndicatorComponent), "timer")]
		public float timer = default;
		
		public void Convert(Unity.Entities.Entity __entity, Unity.Entities.EntityManager __dstManager, GameObjectConversionSystem __conversionSystem)
		{
			var __componentData = new StatusIndicatorComponent()
			{isCleaning = this.isCleaning, timer = this.timer};
			__dstManager.AddComponentData(__entity, __componentData);
		}
	}
}
