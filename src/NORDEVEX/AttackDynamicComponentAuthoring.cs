/*
 * Turns a GameObject reference into an entity reference on an AttackDynamicComponent.
 * DeclareReferencedPrefabs lists projectileEntity as a referenced prefab so it gets converted, and
 * Convert stores that prefab's primary entity in a new component added to this entity.
 */
using Unity.Entities;
using Unity.Entities.Hybrid.Internal;
using UnityEngine;
using Unity.Mathematics;
using System;

namespace NORDEVEX
{
    [DisallowMultipleComponent]
    public class AttackDynamicComponentAuthoring : MonoBehaviour, IConvertGameObjectToEntity, IDeclareReferencedPrefabs
    {
        public GameObject projectileEntity;


        public void Convert(Entity __entity, EntityManager __dstManager, GameObjectConversionSystem __conversionSystem)
        {
            AttackDynamicComponent dataComp = new AttackDynamicComponent();
            // The field is a GameObject but the component member is an Entity, so it is resolved
            // through GetPrimaryEntity instead of copied.
            dataComp.projectileEntity = __conversionSystem.GetPrimaryEntity(projectileEntity);
            __dstManager.AddComponentData(__entity, dataComp);
        }

        public void DeclareReferencedPrefabs(System.Collections.Generic.List<GameObject> __referencedPrefabs)
        {
            // Registering projectileEntity here, before Convert runs, is what gives
            // GetPrimaryEntity an entity to return for it.
            GeneratedAuthoringComponentImplementation.AddReferencedPrefab(__referencedPrefabs, projectileEntity);
        }
    }
}
