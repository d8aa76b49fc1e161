/*
 * Adds a TrapComponent to the converted entity and copies the 14 Inspector fields one to one: two
 * animation types, the trap ID, five timer and frame floats, a rotation speed, the current state
 * and five flags. Nothing is checked or derived, so the authored values become the trap's initial
 * state exactly.
 */
using System;
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;

namespace NORDEVEX
{  
	[DisallowMultipleComponent]
	public class TrapComponentAuthoring : MonoBehaviour,IConvertGameObjectToEntity
	{
		/// <summary>
		/// Both animation-type fields start at the enum's zero value unless they are set in the
		/// Inspector.
		/// </summary>
		[RegisterBinding(typeof(TrapComponent), "appearAnimationType")]
		public StreamAnimationType appearAnimationType = default;
		[RegisterBinding(typeof(TrapComponent), "secondAnimationType")]
		public StreamAnimationType secondAnimationType = default;
		[RegisterBinding(typeof(TrapComponent), "trapID")]
		public TrapID trapID = default;
		/// <summary>
		/// The timer and frame floats all default to 0 and have no range checks here; for example,
		/// an actionTimer of -1 reaches the component as -1.
		/// </summary>
		[RegisterBinding(typeof(TrapComponent), "actionTimer")]
		public float actionTimer = default;
		[RegisterBinding(typeof(TrapComponent), "timer")]
		public float timer = default;
		[RegisterBinding(typeof(TrapComponent), "displayFrame")]
		public float displayFrame = default;
		[RegisterBinding(typeof(TrapComponent), "secondFrame")]
		public float secondFrame = default;
		[RegisterBinding(typeof(TrapComponent), "trigger")]
		public bool trigger = default;
		/// <summary>
		/// Starts at TrapState's zero value unless the Inspector sets another state.
		/// </summary>
		[RegisterBinding(typeof(TrapComponent), "currentState")]
		public TrapState currentState = default;
		[RegisterBinding(typeof(TrapComponent), "rotateSpeed")]
		public float rotateSpeed = default;
		[RegisterBinding(typeof(TrapComponent), "tryRotateToOrigin")]
		public bool tryRotateToOrigin = default;
		[RegisterBinding(typeof(TrapComponent), "additionalTimer")]
		public float additionalTimer = default;
		[RegisterBinding(typeof(TrapComponent), "triggerAdditionalAction")]
		public bool triggerAdditionalAction = default;
		[RegisterBinding(typeof(TrapComponent), "triggerByHeight")]
		public bool triggerByHeight = default;

		/// <summary>
		/// The initializer lists every authoring field. A field added to TrapComponent without a
		/// matching entry here keeps its default after conversion.
		/// </summary>
		public void Convert(Unity.Entities.Entity __entity, Unity.Entities.EntityManager __dstManager, GameObjectConversionSystem __conversionSystem)
        {
			var __componentData = new TrapComponent()
			{appearAnimationType = this.appearAnimationType, secondAnimationType = this.secondAnimationType, trapID = this.trapID, actionTimer = this.actionTimer, timer = this.timer, displayFrame = this.displayFrame, secondFrame = this.secondFrame, trigger = this.trigger, currentState = this.currentState, rotateSpeed = this.rotateSpeed, tryRotateToOrigin = this.tryRotateToOrigin, additionalTimer = this.additionalTimer, triggerAdditionalAction = this.triggerAdditionalAction, triggerByHeight = this.triggerByHeight};
			__dstManager.AddComponentData(__entity, __componentData);
        }
	}
}
