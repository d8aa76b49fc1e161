/*
 * Marks the converted entity with a BossTag component carrying no authored data, so entity queries
 * that require BossTag include it.
 */
using System;
using Unity.Entities;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Burst;
using System.Runtime.CompilerServices;

namespace NORDEVEX
{
    [UnityEngine.DisallowMultipleComponent]
    public class BossTagAuthoring : UnityEngine.MonoBehaviour, IConvertGameObjectToEntity
    {
        
        public void Convert(Unity.Entities.Entity __entity, Unity.Entities.EntityManager __dstManager, GameObjectConversionSystem __conversionSystem)
        {
            // default(BossTag) attaches the tag with zero-initialized contents.
            __dstManager.AddComponentData<global::NORDEVEX.BossTag>(__entity, default(global::NORDEVEX.BossTag));
        }
    }
}
