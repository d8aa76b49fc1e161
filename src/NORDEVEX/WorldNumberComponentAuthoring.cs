/*
 * Adds a WorldNumberComponent describing a number's start point, type, scale, motion and appear
 * and disappear timing, with an animation stream type chosen for each phase. Convert copies all 13
 * fields one to one, so the authored values are the number's initial settings. No duration, scale
 * or direction is checked or adjusted.
 */
using System;
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;

namespace NORDEVEX
{  
	[DisallowMultipleComponent]
	public class WorldNumberComponentAuthoring : MonoBehaviour,IConvertGameObjectToEntity
	{
		/// <summary>
		/// Bound per lane in z, y, x order; each attribute names its own lane.
		/// </summary>
		[RegisterBinding(typeof(WorldNumberComponent), "startPoint.z",true)][RegisterBinding(typeof(WorldNumberComponent), "startPoint.y",true)][RegisterBinding(typeof(WorldNumberComponent), "startPoint.x",true)]
		public Unity.Mathematics.float3 startPoint = default;
		[RegisterBinding(typeof(WorldNumberComponent), "type")]
		public WorldNumberID type = default;
		[RegisterBinding(typeof(WorldNumberComponent), "movementDuration")]
		public float movementDuration = default;
		[RegisterBinding(typeof(WorldNumberComponent), "scale")]
		public float scale = default;
		/// <summary>
		/// Only x and y lanes exist and are bound. The value is copied unnormalized, so (3, 4)
		/// arrives with length 5.
		/// </summary>
		[RegisterBinding(typeof(WorldNumberComponent), "direction.y",true)][RegisterBinding(typeof(WorldNumberComponent), "direction.x",true)]
		public Unity.Mathematics.float2 direction = default;
		/// <summary>
		/// The vertical and horizontal movement amounts are separate floats from direction, and
		/// both default to 0.
		/// </summary>
		[RegisterBinding(typeof(WorldNumberComponent), "movementY")]
		public float movementY = default;
		[RegisterBinding(typeof(WorldNumberComponent), "movementXZ")]
		public float movementXZ = default;
		/// <summary>
		/// The appear, disappear and movement durations each default to 0 and are not compared with
		/// each other here.
		/// </summary>
		[RegisterBinding(typeof(WorldNumberComponent), "appearDuration")]
		public float appearDuration = default;
		[RegisterBinding(typeof(WorldNumberComponent), "disappearDuration")]
		public float disappearDuration = default;
		/// <summary>
		/// The four stream fields start at StreamAnimationType's zero value unless chosen in the
		/// Inspector.
		/// </summary>
		[RegisterBinding(typeof(WorldNumberComponent), "appearStream")]
		public StreamAnimationType appearStream = default;
		[RegisterBinding(typeof(WorldNumberComponent), "disappearStream")]
		public StreamAnimationType disappearStream = default;
		[RegisterBinding(typeof(WorldNumberComponent), "movementStreamY")]
		public StreamAnimationType movementStreamY = default;
		[RegisterBinding(typeof(WorldNumberComponent), "movementStreamXZ")]
		public StreamAnimationType movementStreamXZ = default;
		
		public void Convert(Unity.Entities.Entity __entity, Unity.Entities.EntityManager __dstManager, GameObjectConversionSystem __conversionSystem)
		{
			var __componentData = new WorldNumberComponent()
			{startPoint = this.startPoint, type = this.type, movementDuration = this.movementDuration, scale = this.scale, direction = this.direction, movementY = this.movementY, movementXZ = this.movementXZ, appearDuration = this.appearDuration, disappearDuration = this.disappearDuration, appearStream = this.appearStream, disappearStream = this.disappearStream, movementStreamY = this.movementStreamY, movementStreamXZ = this.movementStreamXZ};
			__dstManager.AddComponentData(__entity, __componentData);
		}
	}
}
