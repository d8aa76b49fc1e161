/*
 * Copies indicator settings from the Inspector into an IndicatorComponent on the converted entity:
 * a rotation and an offset rotation, a size, a state, timings and two eases. Convert copies each
 * of the nine fields unchanged and adds the component.
 */
using System;
using UnityEngine;
using Unity.Entities;
using Unity.Mathematics;

namespace NORDEVEX
{
	[DisallowMultipleComponent]
	public class IndicatorComponentAuthoring : MonoBehaviour
		, IConvertGameObjectToEntity
	{
		/// <summary>
		/// rotation is a single float, separate from offsetRotation, and each is copied to its own
		/// field.
		/// </summary>
		[Unity.Entities.RegisterBinding(typeof(IndicatorComponent), "rotation")]
		public float rotation;
		/// <summary>
		/// A UnityEngine.Quaternion rather than a Unity.Mathematics quaternion, bound as one field
		/// and assigned as-is in Convert.
		/// </summary>
		[Unity.Entities.RegisterBinding(typeof(IndicatorComponent), "offsetRotation")]
		public Quaternion offsetRotation;
		[Unity.Entities.RegisterBinding(typeof(IndicatorComponent), "size")]
		public float size;
		[Unity.Entities.RegisterBinding(typeof(IndicatorComponent), "state")]
		public IndicatorStates state;
		/// <summary>
		/// time, transitionTime and delayTime are copied as authored. Convert does not relate them
		/// to each other.
		/// </summary>
		[Unity.Entities.RegisterBinding(typeof(IndicatorComponent), "time")]
		public float time;
		[Unity.Entities.RegisterBinding(typeof(IndicatorComponent), "transitionTime")]
		public float transitionTime;
		[Unity.Entities.RegisterBinding(typeof(IndicatorComponent), "delayTime")]
		public float delayTime;
		/// <summary>
		/// appearEase and disappearEase are separate enum values, so each can be set on its own.
		/// </summary>
		[Unity.Entities.RegisterBinding(typeof(IndicatorComponent), "appearEase")]
		public InterporlationEases appearEase;
		[Unity.Entities.RegisterBinding(typeof(IndicatorComponent), "disappearEase")]
		public InterporlationEases disappearEase;

		public void Convert(Entity __entity, EntityManager __dstManager, GameObjectConversionSystem __conversionSystem)
		{
			// Built from default, so any component field not assigned below stays zero or false.
			IndicatorComponent __temp = default;
			__temp.rotation = rotation;
			__temp.offsetRotation = offsetRotation;
			__temp.size = size;
			__temp.state = state;
			__temp.time = time;
			__temp.transitionTime = transitionTime;
			__temp.delayTime = delayTime;
			__temp.appearEase = appearEase;
			__temp.disappearEase = disappearEase;
			__dstManager.AddComponentData(__entity, __temp);
		}
	}
}
