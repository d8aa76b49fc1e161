/*
 * Adds an AnimationDataComponent to the entity during conversion, holding the blob asset reference
 * to AnimationDataDesc that was set on this script.
 */
using Unity.Entities;
using UnityEngine;
using Unity.Mathematics;
using System;

namespace NORDEVEX
{
    [DisallowMultipleComponent]
    public class AnimationDataComponentAuthoring : MonoBehaviour, IConvertGameObjectToEntity
    {
        [RegisterBinding(typeof(AnimationDataComponent), nameof(AnimationDataComponent.animationDataRef))]
        public BlobAssetReference<AnimationDataDesc> animationDataRef;


        public void Convert(Entity __entity, EntityManager __dstManager, GameObjectConversionSystem __conversionSystem)
        {
            AnimationDataComponent dataComp = new AnimationDataComponent();
            // Copying a BlobAssetReference copies the handle, not the blob data. Every entity
            // converted with the same reference therefore points at one shared AnimationDataDesc.
            dataComp.animationDataRef = animationDataRef;
            __dstManager.AddComponentData(__entity, dataComp);
        }
    }
}
