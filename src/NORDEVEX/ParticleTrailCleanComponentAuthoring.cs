/*
 * Copies one enum clean mode from the Inspector into a ParticleTrailCleanComponent on the
 * converted entity.
 */
using System;
using UnityEngine;
using Unity.Entities;
using Unity.Mathematics;

namespace NORDEVEX
{
	[DisallowMultipleComponent]
	public class ParticleTrailCleanComponentAuthoring : MonoBehaviour
		, IConvertGameObjectToEntity
	{
		[Unity.Entities.RegisterBinding(typeof(ParticleTrailCleanComponent), "cleanMode")]
		public PartilceKeepTrailCleanMode cleanMode;

		public void Convert(Entity __entity, EntityManager __dstManager, GameObjectConversionSystem __conversionSystem)
		{
			// Starts from default, and cleanMode is the only field set, copied as its
			// PartilceKeepTrailCleanMode enum value.
			ParticleTrailCleanComponent __temp = default;
			__temp.cleanMode = cleanMode;
			__dstManager.AddComponentData(__entity, __temp);
		}
	}
}
