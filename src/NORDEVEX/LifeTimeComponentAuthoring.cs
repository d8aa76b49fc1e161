/*
 * Copies lifetime settings from the Inspector into a LifeTimeComponent on the converted entity.
 * The settings are times, flags, enum commands and ids, a scale, a clean mode and an RGBA colour.
 * Enum fields keep their enum types, and the float4 colour is bound per channel. Convert copies
 * all fifteen fields unchanged and adds the component in one call.
 */
using System;
using UnityEngine;
using Unity.Entities;
using Unity.Mathematics;

namespace NORDEVEX
{
	[DisallowMultipleComponent]
	public class LifeTimeComponentAuthoring : MonoBehaviour
		, IConvertGameObjectToEntity
	{
		/// <summary>
		/// lifetime and totalLifetime are copied independently. Nothing here sets one from the
		/// other.
		/// </summary>
		[Unity.Entities.RegisterBinding(typeof(LifeTimeComponent), "lifetime")]
		public float lifetime;
		[Unity.Entities.RegisterBinding(typeof(LifeTimeComponent), "totalLifetime")]
		public float totalLifetime;
		[Unity.Entities.RegisterBinding(typeof(LifeTimeComponent), "birthAtDead")]
		public bool birthAtDead;
		[Unity.Entities.RegisterBinding(typeof(LifeTimeComponent), "birthPropID")]
		public EntityPropID birthPropID;
		/// <summary>
		/// commandType and commandNearLifeTimeExpire share the AfterLifetimeCommandType enum but
		/// are separate fields, so each gets its own value.
		/// </summary>
		[Unity.Entities.RegisterBinding(typeof(LifeTimeComponent), "commandType")]
		public AfterLifetimeCommandType commandType;
		[Unity.Entities.RegisterBinding(typeof(LifeTimeComponent), "enemyID")]
		public EnemyID enemyID;
		[Unity.Entities.RegisterBinding(typeof(LifeTimeComponent), "commandNearLifeTimeExpire")]
		public AfterLifetimeCommandType commandNearLifeTimeExpire;
		[Unity.Entities.RegisterBinding(typeof(LifeTimeComponent), "startTime")]
		public float startTime;
		[Unity.Entities.RegisterBinding(typeof(LifeTimeComponent), "scale")]
		public float scale;
		[Unity.Entities.RegisterBinding(typeof(LifeTimeComponent), "keepAlive")]
		public bool keepAlive;
		/// <summary>
		/// cleanType is copied even when useDifferentClean is false. Convert makes nothing depend
		/// on the flags.
		/// </summary>
		[Unity.Entities.RegisterBinding(typeof(LifeTimeComponent), "cleanType")]
		public CleanType cleanType;
		[Unity.Entities.RegisterBinding(typeof(LifeTimeComponent), "useDifferentClean")]
		public bool useDifferentClean;
		[Unity.Entities.RegisterBinding(typeof(LifeTimeComponent), "forceClean")]
		public bool forceClean;
		[Unity.Entities.RegisterBinding(typeof(LifeTimeComponent), "changeColor")]
		public bool changeColor;
		/// <summary>
		/// Bound per channel: x, y, z and w of the Inspector float4 map to color.x through color.w
		/// on the component.
		/// </summary>
		[Unity.Entities.RegisterBinding(typeof(LifeTimeComponent), "color.x", true)]
		[Unity.Entities.RegisterBinding(typeof(LifeTimeComponent), "color.y", true)]
		[Unity.Entities.RegisterBinding(typeof(LifeTimeComponent), "color.z", true)]
		[Unity.Entities.RegisterBinding(typeof(LifeTimeComponent), "color.w", true)]
		public float4 color;

		public void Convert(Entity __entity, EntityManager __dstManager, GameObjectConversionSystem __conversionSystem)
		{
			// default leaves component fields not listed below at zero or false.
			LifeTimeComponent __temp = default;
			__temp.lifetime = lifetime;
			__temp.totalLifetime = totalLifetime;
			__temp.birthAtDead = birthAtDead;
			__temp.birthPropID = birthPropID;
			__temp.commandType = commandType;
			__temp.enemyID = enemyID;
			__temp.commandNearLifeTimeExpire = commandNearLifeTimeExpire;
			__temp.startTime = startTime;
			__temp.scale = scale;
			__temp.keepAlive = keepAlive;
			__temp.cleanType = cleanType;
			__temp.useDifferentClean = useDifferentClean;
			__temp.forceClean = forceClean;
			__temp.changeColor = changeColor;
			__temp.color = color;
			// The component is added once, after all fifteen fields are set.
			__dstManager.AddComponentData(__entity, __temp);
		}
	}
}
