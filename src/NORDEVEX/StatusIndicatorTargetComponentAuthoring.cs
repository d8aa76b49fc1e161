/*
 * Adds a StatusIndicatorTargetComponent whose hostEntity is an entity reference resolved from an
 * Inspector GameObject; the flags and values are copied directly. DeclareReferencedPrefabs
 * registers that GameObject with conversion so it gets a converted entity of its own. Convert then
 * looks that entity up through the conversion system.
 */
using System;
using System.Collections.Generic;
using Unity.Entities;
using Unity.Entities.Hybrid.Internal;
using Unity.Mathematics;
using UnityEngine;

namespace NORDEVEX
{  
	[DisallowMultipleComponent]
	public class StatusIndicatorTargetComponentAuthoring : MonoBehaviour,IConvertGameObjectToEntity,IDeclareReferencedPrefabs
	{
		/// <summary>
		/// Stored as a GameObject, and turned into the component's Entity field only inside
		/// Convert.
		/// </summary>
		public GameObject hostEntity = default;
		[RegisterBinding(typeof(StatusIndicatorTargetComponent), "isEnemy")]
		public bool isEnemy = default;
		[RegisterBinding(typeof(StatusIndicatorTargetComponent), "isBreakle")]
		public bool isBreakle = default;
		[RegisterBinding(typeof(StatusIndicatorTargetComponent), "accumulatedValue")]
		public float accumulatedValue = default;
		[RegisterBinding(typeof(StatusIndicatorTargetComponent), "instancedItemID")]
		public int instancedItemID = default;
		[RegisterBinding(typeof(StatusIndicatorTargetComponent), "statusEffectID")]
		public StatusEffectID statusEffectID = default;
		[RegisterBinding(typeof(StatusIndicatorTargetComponent), "clearFlag")]
		public bool clearFlag = default;
		
		public void Convert(Unity.Entities.Entity __entity, Unity.Entities.EntityManager __dstManager, GameObjectConversionSystem __conversionSystem)
		{
			// GetPrimaryEntity maps the GameObject to the entity made for it. For a prefab this
			// works because conversion calls DeclareReferencedPrefabs before Convert, and that
			// call added the prefab to the set being converted.
			var __componentData = new StatusIndicatorTargetComponent()
			{hostEntity = __conversionSystem.GetPrimaryEntity(this.hostEntity), isEnemy = this.isEnemy, isBreakle = this.isBreakle, accumulatedValue = this.accumulatedValue, instancedItemID = this.instancedItemID, statusEffectID = this.statusEffectID, clearFlag = this.clearFlag};
			__dstManager.AddComponentData(__entity, __componentData);
		}
		public void DeclareReferencedPrefabs(List<GameObject> __referencedPrefabs)
		{
			// Registers the same hostEntity field that Convert resolves, so both methods always
			// act on one reference.
			__referencedPrefabs.AddReferencedPrefab(hostEntity);
		}
	}
}
