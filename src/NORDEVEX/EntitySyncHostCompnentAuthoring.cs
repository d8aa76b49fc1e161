/*
 * Attaches an EntitySyncHostCompnent to the entity made from this GameObject during
 * GameObject-to-entity conversion. Convert copies the five Inspector fields into a fresh struct
 * and adds it to the entity. Each RegisterBinding attribute ties one authoring field to the
 * component field of the same name, so tools that read these bindings can map one onto the other.
 */
using System;
using UnityEngine;
using Unity.Entities;
using Unity.Mathematics;

namespace NORDEVEX
{
	[DisallowMultipleComponent]
	public class EntitySyncHostCompnentAuthoring : MonoBehaviour
		, IConvertGameObjectToEntity
	{
		[Unity.Entities.RegisterBinding(typeof(EntitySyncHostCompnent), "isSync")]
		public bool isSync;
		[Unity.Entities.RegisterBinding(typeof(EntitySyncHostCompnent), "syncWithAnchor")]
		public bool syncWithAnchor;
		[Unity.Entities.RegisterBinding(typeof(EntitySyncHostCompnent), "cleanParticleSystem")]
		public bool cleanParticleSystem;
		[Unity.Entities.RegisterBinding(typeof(EntitySyncHostCompnent), "cleanMode")]
		public CleanType cleanMode;
		[Unity.Entities.RegisterBinding(typeof(EntitySyncHostCompnent), "hasSfx")]
		public bool hasSfx;

		public void Convert(Entity __entity, EntityManager __dstManager, GameObjectConversionSystem __conversionSystem)
		{
			// Starting from default means any field of the component not assigned below stays zero
			// or false on the entity.
			EntitySyncHostCompnent __temp = default;
			__temp.isSync = isSync;
			__temp.syncWithAnchor = syncWithAnchor;
			__temp.cleanParticleSystem = cleanParticleSystem;
			__temp.cleanMode = cleanMode;
			__temp.hasSfx = hasSfx;
			__dstManager.AddComponentData(__entity, __temp);
		}
	}
}
