/*
 * Adds a TrailComponent built from four Inspector fields: two progress floats, an initialized flag
 * and a previous position. Every value passes through unchanged, so whatever is authored becomes
 * the entity's starting trail state.
 */
using System;
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;

namespace NORDEVEX
{  
	[DisallowMultipleComponent]
	public class TrailComponentAuthoring : MonoBehaviour,IConvertGameObjectToEntity
	{
		[RegisterBinding(typeof(TrailComponent), "progressOverDistance")]
		public float progressOverDistance = default;
		[RegisterBinding(typeof(TrailComponent), "progressMaximum")]
		public float progressMaximum = default;
		/// <summary>
		/// Defaults to false, so the component starts uninitialized unless the box is ticked in the
		/// Inspector.
		/// </summary>
		[RegisterBinding(typeof(TrailComponent), "initialized")]
		public bool initialized = default;
		/// <summary>
		/// The position is bound per lane in y, x, z order; each attribute names its own lane, so
		/// the order does not change the pairing.
		/// </summary>
		[RegisterBinding(typeof(TrailComponent), "prevPosition.y",true)][RegisterBinding(typeof(TrailComponent), "prevPosition.x",true)][RegisterBinding(typeof(TrailComponent), "prevPosition.z",true)]
		public Unity.Mathematics.float3 prevPosition = default;
		
		public void Convert(Unity.Entities.Entity __entity, Unity.Entities.EntityManager __dstManager, GameObjectConversionSystem __conversionSystem)
		{
			var __componentData = new TrailComponent()
			{progressOverDistance = this.progressOverDistance, progressMaximum = this.progressMaximum, initialized = this.initialized, prevPosition = this.prevPosition};
			__dstManager.AddComponentData(__entity, __componentData);
		}
	}
}
