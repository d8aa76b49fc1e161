/*
 * Adds an ArrowProjectileComponent to the entity, with its hasEmitted flag copied from the
 * inspector as the starting value.
 */
using Unity.Entities;
using UnityEngine;
using Unity.Mathematics;
using System;

namespace NORDEVEX
{
    [DisallowMultipleComponent]
    public class ArrowProjectileComponentAuthoring : MonoBehaviour, IConvertGameObjectToEntity
    {
        [RegisterBinding(typeof(ArrowProjectileComponent), nameof(ArrowProjectileComponent.hasEmitted))]
        public bool hasEmitted;


        public void Convert(Entity __entity, EntityManager __dstManager, GameObjectConversionSystem __conversionSystem)
        {
            ArrowProjectileComponent dataComp = new ArrowProjectileComponent();
            dataComp.hasEmitted = hasEmitted;
            __dstManager.AddComponentData(__entity, dataComp);
        }
    }
}
