/*
 * Contract that converts prefabs to ECS entities, either plain or managed with a clear for managed
 * ones. It also looks props up by ID, lists status indicators, and has an Initialize call.
 */
using System.Collections.Generic;

using Unity.Entities;

using UnityEngine;

namespace NORDEVEX
{
	public interface IEntityPropProvider
	{
		Entity ConvertEntity(GameObject entityPrefab);
		Entity ConvertManagedEntity(GameObject entityPrefab);
        void ClearManagedEntities();
		Entity GetConvertedEntityProp(EntityPropID entityPropID);
		void Initialize();
        List<ConvertedStatusIndicator> GetConvertedStatusIndicators();
	}
}
