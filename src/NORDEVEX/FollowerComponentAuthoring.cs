/*
 * Gives the converted entity a FollowerComponent that points at another GameObject's entity and
 * holds an offset. DeclareReferencedPrefabs adds the referenced GameObject to the conversion's
 * prefab list. Convert then resolves it with GetPrimaryEntity, so the component stores an Entity
 * handle rather than the GameObject itself.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Unity.Entities;
using Unity.Entities.Hybrid.Internal;
using Unity.Mathematics;

namespace NORDEVEX
{
	[DisallowMultipleComponent]
	public class FollowerComponentAuthoring : MonoBehaviour
		, IConvertGameObjectToEntity
		, IDeclareReferencedPrefabs
	{
		/// <summary>
		/// Has no RegisterBinding, because it is not copied as a value: Convert turns it into an
		/// Entity handle.
		/// </summary>
		public GameObject entity;
		[Unity.Entities.RegisterBinding(typeof(FollowerComponent), "offset.x", true)]
		[Unity.Entities.RegisterBinding(typeof(FollowerComponent), "offset.y", true)]
		[Unity.Entities.RegisterBinding(typeof(FollowerComponent), "offset.z", true)]
		public float3 offset;

		public void Convert(Entity __entity, EntityManager __dstManager, GameObjectConversionSystem __conversionSystem)
		{
			FollowerComponent __temp = default;
			// GetPrimaryEntity maps the authored GameObject to the entity the conversion system
			// made for it.
			__temp.entity = __conversionSystem.GetPrimaryEntity(entity);
			__temp.offset = offset;
			__dstManager.AddComponentData(__entity, __temp);
		}

		public void DeclareReferencedPrefabs(List<GameObject> __referencedPrefabs)
		{
			// Registers the referenced GameObject, so its converted entity exists for
			// GetPrimaryEntity to look up.
			GeneratedAuthoringComponentImplementation.AddReferencedPrefab(__referencedPrefabs, entity);
		}
	}
}
