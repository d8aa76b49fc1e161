/*
 * Builds a dynamic buffer of StatusEffectComponent elements on the converted entity from an
 * Inspector array, one element per array entry, so an entity can start with several status
 * effects. The nested serializable struct has the same fields as the buffer element, and Convert
 * copies them across one by one.
 */
using System;
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;

namespace NORDEVEX
{  
	[DisallowMultipleComponent]
	public class StatusEffectComponentAuthoring : MonoBehaviour,IConvertGameObjectToEntity
	{
		[Serializable]public struct ___StatusEffectComponentGeneratedStruct___{
			public StatusEffectID statusID;
			public float duration;
			public float value;
			public float accumulatedValue;
			public bool indicatorInitialized;
			public Entity indicatorEntity;
			public Byte indicatorId;
			public bool isLingeringEffect;
			public Entity vfxEntity;
			public bool isEnemy;
			public int currentInstancedItemID;
			public int previousInstancedItemID;
		}
		/// <summary>
		/// Must be non-null when Convert runs, because its Length sizes the buffer; an empty array
		/// yields an empty buffer.
		/// </summary>
		public ___StatusEffectComponentGeneratedStruct___[] Values = default;
		public void Convert(Unity.Entities.Entity __entity, Unity.Entities.EntityManager __dstManager, GameObjectConversionSystem __conversionSystem)
		{
			
			var data = __dstManager.AddBuffer<StatusEffectComponent>(__entity);
			// ResizeUninitialized leaves element memory unset, so every index must be written by
			// the loop below; for example, three entries give a buffer of length 3, and indices 0,
			// 1 and 2 are each filled.
			data.ResizeUninitialized(this.Values.Length);
			for (int i = 0; i < data.Length; i++)
			{
				var __self = this.Values[i];
				{
					// indicatorEntity and vfxEntity are copied as raw Entity values, with no
					// GetPrimaryEntity lookup like the one used for GameObject references.
					data[i] = new StatusEffectComponent()
					{statusID = __self.statusID, duration = __self.duration, value = __self.value, accumulatedValue = __self.accumulatedValue, indicatorInitialized = __self.indicatorInitialized, indicatorEntity = __self.indicatorEntity, indicatorId = __self.indicatorId, isLingeringEffect = __self.isLingeringEffect, vfxEntity = __self.vfxEntity, isEnemy = __self.isEnemy, currentInstancedItemID = __self.currentInstancedItemID, previousInstancedItemID = __self.previousInstancedItemID};
				}
			}
		}
	}
}
