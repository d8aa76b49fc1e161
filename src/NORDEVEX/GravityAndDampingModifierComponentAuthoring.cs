/*
 * Copies gravity and linear-damping settings from the Inspector into a
 * GravityAndDampingModifierComponent on the converted entity. Gravity and linear damping each have
 * their own group of fields: an enable flag, an ease, a start and end value, a timer and a
 * duration. Those groups sit beside a master enableModify flag, a y threshold and a stored
 * previous position. Convert copies all sixteen fields unchanged and adds the component in one
 * call.
 */
using System;
using UnityEngine;
using Unity.Entities;
using Unity.Mathematics;

namespace NORDEVEX
{
	[DisallowMultipleComponent]
	public class GravityAndDampingModifierComponentAuthoring : MonoBehaviour
		, IConvertGameObjectToEntity
	{
		[Unity.Entities.RegisterBinding(typeof(GravityAndDampingModifierComponent), "enableModify")]
		public bool enableModify;
		/// <summary>
		/// previousPos is bound per axis, so x, y and z each map to their own field on the
		/// component.
		/// </summary>
		[Unity.Entities.RegisterBinding(typeof(GravityAndDampingModifierComponent), "previousPos.x", true)]
		[Unity.Entities.RegisterBinding(typeof(GravityAndDampingModifierComponent), "previousPos.y", true)]
		[Unity.Entities.RegisterBinding(typeof(GravityAndDampingModifierComponent), "previousPos.z", true)]
		public float3 previousPos;
		[Unity.Entities.RegisterBinding(typeof(GravityAndDampingModifierComponent), "yPosStartModifyPhysics")]
		public float yPosStartModifyPhysics;
		[Unity.Entities.RegisterBinding(typeof(GravityAndDampingModifierComponent), "disableModifyRotation")]
		public bool disableModifyRotation;
		[Unity.Entities.RegisterBinding(typeof(GravityAndDampingModifierComponent), "enableModifyGravity")]
		public bool enableModifyGravity;
		/// <summary>
		/// gravityEase and dampingLinearEase are InterporlationEases enum values, copied as the
		/// enum and not converted to a number.
		/// </summary>
		[Unity.Entities.RegisterBinding(typeof(GravityAndDampingModifierComponent), "gravityEase")]
		public InterporlationEases gravityEase;
		/// <summary>
		/// Start, end, timer and duration are copied as authored. Convert does not check that start
		/// differs from end, that duration is non-zero, or that the timer lies within the duration.
		/// </summary>
		[Unity.Entities.RegisterBinding(typeof(GravityAndDampingModifierComponent), "gravityFactorStart")]
		public float gravityFactorStart;
		[Unity.Entities.RegisterBinding(typeof(GravityAndDampingModifierComponent), "gravityFactorEnd")]
		public float gravityFactorEnd;
		[Unity.Entities.RegisterBinding(typeof(GravityAndDampingModifierComponent), "timerGravityModify")]
		public float timerGravityModify;
		[Unity.Entities.RegisterBinding(typeof(GravityAndDampingModifierComponent), "durationGravityModify")]
		public float durationGravityModify;
		/// <summary>
		/// The linear-damping group mirrors the gravity group field for field, with its own enable
		/// flag and its own ease.
		/// </summary>
		[Unity.Entities.RegisterBinding(typeof(GravityAndDampingModifierComponent), "enableModifyLinearDamping")]
		public bool enableModifyLinearDamping;
		[Unity.Entities.RegisterBinding(typeof(GravityAndDampingModifierComponent), "dampingLinearEase")]
		public InterporlationEases dampingLinearEase;
		[Unity.Entities.RegisterBinding(typeof(GravityAndDampingModifierComponent), "dampingLinearStart")]
		public float dampingLinearStart;
		[Unity.Entities.RegisterBinding(typeof(GravityAndDampingModifierComponent), "dampingLinearEnd")]
		public float dampingLinearEnd;
		[Unity.Entities.RegisterBinding(typeof(GravityAndDampingModifierComponent), "timerDampingLinearModify")]
		public float timerDampingLinearModify;
		[Unity.Entities.RegisterBinding(typeof(GravityAndDampingModifierComponent), "durationDampingLinearModify")]
		public float durationDampingLinearModify;

		public void Convert(Entity __entity, EntityManager __dstManager, GameObjectConversionSystem __conversionSystem)
		{
			// Built from default, so a component field with no matching assignment below stays
			// zero or false.
			GravityAndDampingModifierComponent __temp = default;
			__temp.enableModify = enableModify;
			__temp.previousPos = previousPos;
			__temp.yPosStartModifyPhysics = yPosStartModifyPhysics;
			__temp.disableModifyRotation = disableModifyRotation;
			__temp.enableModifyGravity = enableModifyGravity;
			__temp.gravityEase = gravityEase;
			__temp.gravityFactorStart = gravityFactorStart;
			__temp.gravityFactorEnd = gravityFactorEnd;
			__temp.timerGravityModify = timerGravityModify;
			__temp.durationGravityModify = durationGravityModify;
			__temp.enableModifyLinearDamping = enableModifyLinearDamping;
			__temp.dampingLinearEase = dampingLinearEase;
			__temp.dampingLinearStart = dampingLinearStart;
			__temp.dampingLinearEnd = dampingLinearEnd;
			__temp.timerDampingLinearModify = timerDampingLinearModify;
			__temp.durationDampingLinearModify = durationDampingLinearModify;
			// The whole struct is added at once, with every flag and value taken straight from the
			// Inspector.
			__dstManager.AddComponentData(__entity, __temp);
		}
	}
}
