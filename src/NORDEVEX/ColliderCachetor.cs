/*
 * Replaces an entity's physics collider with a resized copy and reuses copies made earlier. Each
 * Update method reads the entity's PhysicsCollider and checks its shape type. It then searches one
 * shared list of ColliderCacheData for a matching entry, and either assigns the cached blob or
 * creates a new collider, records it and assigns that. ColliderCacheData.Equal does the tolerant
 * key matching. Dispose releases the cached blobs once. The static helpers build a collider cast
 * input and widen a capsule's collision filter.
 */
using System;
using System.Collections.Generic;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Physics;
using UnityEngine;
using Collider = Unity.Physics.Collider;
using BoxCollider = Unity.Physics.BoxCollider;

namespace NORDEVEX 
{
    public class ColliderCachetor
    {
        /// <summary>
        /// Shared by every shape; the Update methods only append to it, on each cache miss, and
        /// only Dispose removes entries.
        /// </summary>
        private readonly List<ColliderCacheData> caches = new List<ColliderCacheData>();
        private bool m_IsDisposed = false;


        public void Dispose()
        {
            if (m_IsDisposed)
                return;

            m_IsDisposed = true;

            // The increment step adds and subtracts one, so i stays 0. Each pass disposes the blob
            // at the head of the list and removes that entry, and the loop ends when the list is
            // empty.
            for (int i = 0; i < caches.Count; i--, i++)
            {
                var cache = this.caches[i];
                
                // Skips entries whose blob reference was never created.
                if (cache.mainCache.IsCreated) 
                    cache.mainCache.Dispose();

                caches.Remove(cache);
            } 
        }


        /// <summary>
        /// Wraps a blob collider in a cast from RayFrom to RayTo with the given orientation. The
        /// input holds a raw pointer into the blob, so the blob must stay alive for as long as the
        /// input is used.
        /// </summary>
        public static ColliderCastInput GetColliderCastInput(float3 RayFrom, float3 RayTo, quaternion orientation,BlobAssetReference<Collider> blobAssetCollider)
        {
            unsafe
            {
                return new ColliderCastInput()
                {
                    Collider = (Collider*)blobAssetCollider.GetUnsafePtr(),
                    Orientation = orientation,
                    Start = RayFrom,
                    End = RayTo
                };
            }
        }

        /// <summary>
        /// Replaces a box collider with one whose size is the current size times scale. Entities
        /// with the same scale and box size receive the same cached blob, so no single entity owns
        /// it.
        /// </summary>
        public unsafe void UpdateBoxCollider(EntityManager entityManager,Entity entity, float scale)
        {
            var physicsCollider = entityManager.GetComponentData<PhysicsCollider>(entity);
            var value = physicsCollider.Value;

            // For any other shape the component is written back unchanged and nothing is cached.
            if (value.Value.Type != ColliderType.Box)
            {
                entityManager.SetComponentData<PhysicsCollider>(entity, physicsCollider);
                return;
            }


            ColliderCacheData cache =null;
            // For example, size (1, 2, 1) with scale 2 gives (2, 4, 2). The stored scale only has
            // to be within 0.01 of scale.
            var expectedSize = ((BoxCollider*)physicsCollider.ColliderPtr)->Geometry.Size * scale;

            //寻找缓存，如果找到了，就直接拿旧的缓存来使用
            cache = caches.Find((item) =>
            {
                // Every collider shape shares one cache list, so a match also requires a box
                // whose size equals the scaled size of the entity's current box.
                return item.Equal(scale) && item.mainCache.Value.Type == ColliderType.Box
                    && math.all(((BoxCollider*)item.mainCache.GetUnsafePtr())->Geometry.Size == expectedSize);
            });


           
            if (cache == null)
            {
                //没有找到就直接计算一个新的，并且添加到缓存表中
                var boxCollider = (BoxCollider*)physicsCollider.ColliderPtr;
                var geometry = boxCollider->Geometry;
                // The geometry is a struct copy, so scaling it leaves the current collider
                // untouched; its filter and material carry over to the new box.
                geometry.Size *= scale;


                var newCollider = BoxCollider.Create(geometry, boxCollider->Filter, boxCollider->Material);
                physicsCollider.Value = newCollider;

                //添加缓存
                caches.Add(new ColliderCacheData
                    ( 
                       scaleOrSize: scale,
                       mainCache: newCollider
                    ));

                Debug.Log($"No found BlobAssetReference with scale :{scale} from cache, create an new instance and add it to cache");
            }
            else
            {
                //找到了就直接使用
                physicsCollider.Value = cache.mainCache;
            }

            // Written back on both hit and miss so the entity points at the chosen blob.
            entityManager.SetComponentData<PhysicsCollider>(entity, physicsCollider);
        }



        /// <summary>
        /// Scales only the cylinder's radius. A hit needs the stored scale within 0.01 of scale and
        /// a cached radius exactly equal to the current radius times scale; for example, radius 0.5
        /// with scale 2 needs a cached radius of 1.
        /// </summary>
        public unsafe void UpdateCylinderColliderScale(EntityManager entityManager, Entity entity, float scale)
        {
            var physicsCollider = entityManager.GetComponentData<PhysicsCollider>(entity);
            var value = physicsCollider.Value;

            if (value.Value.Type != ColliderType.Cylinder)
            {
                entityManager.SetComponentData<PhysicsCollider>(entity, physicsCollider);
                return;
            }


            ColliderCacheData cache = null;

            //先寻找缓存，如果找到了，就直接拿旧的缓存来使用
            var expectedRadius = ((CylinderCollider*)physicsCollider.ColliderPtr)->Geometry.Radius * scale;
            cache = caches.Find((item) =>
            {
                return item.Equal(scale) && item.mainCache.Value.Type == ColliderType.Cylinder
                    && ((CylinderCollider*)item.mainCache.GetUnsafePtr())->Geometry.Radius == expectedRadius;
            });

            if (cache == null)
            {
                //没有找到就直接计算一个新的，并且添加到缓存表中
                var cylinderCollider = (CylinderCollider*)physicsCollider.ColliderPtr;
                var geometry = cylinderCollider->Geometry;
                geometry.Radius *= scale;

                var newCollider = CylinderCollider.Create(geometry, cylinderCollider->Filter, cylinderCollider->Material);
                physicsCollider.Value = newCollider;

                //添加缓存
                caches.Add(new ColliderCacheData
                    ( 
                       scaleOrSize: scale, 
                       mainCache: newCollider
                    ));

                Debug.Log($"No found BlobAssetReference with radius :{scale} from cache, create an new instance and add it to cache");
            }
            else
            {
                //找到了就直接使用
                physicsCollider.Value = cache.mainCache;
            }

            entityManager.SetComponentData<PhysicsCollider>(entity, physicsCollider);
        }

        /// <summary>
        /// Sets the cylinder's radius to an absolute value instead of scaling it. Entries are keyed
        /// by the radius itself, and a hit needs both the key and the cached radius within 0.01, so
        /// 1.005 reuses a blob made for 1.0.
        /// </summary>
        public unsafe void UpdateCylinderCollider(EntityManager entityManager, Entity entity, float radius)
        {
            var physicsCollider = entityManager.GetComponentData<PhysicsCollider>(entity);
            var value = physicsCollider.Value;

            if (value.Value.Type != ColliderType.Cylinder)
            {
                entityManager.SetComponentData<PhysicsCollider>(entity, physicsCollider);
                return;
            }


            ColliderCacheData cache = null;

            //先寻找缓存，如果找到了，就直接拿旧的缓存来使用
            cache = caches.Find((item) =>
            {
                return item.Equal(radius) && item.mainCache.Value.Type == ColliderType.Cylinder
                    && math.abs(((CylinderCollider*)item.mainCache.GetUnsafePtr())->Geometry.Radius - radius) < 0.01f;
            });

            if (cache == null)
            {
                //没有找到就直接计算一个新的，并且添加到缓存表中
                var cylinderCollider = (CylinderCollider*)physicsCollider.ColliderPtr;
                var geometry = cylinderCollider->Geometry;
                geometry.Radius = radius;

                var newCollider = CylinderCollider.Create(geometry, cylinderCollider->Filter, cylinderCollider->Material);
                physicsCollider.Value = newCollider;

                //添加缓存
                caches.Add(new ColliderCacheData
                    ( 
                       scaleOrSize: radius,
                       mainCache: newCollider
                    ));

                Debug.Log($"No found BlobAssetReference with radius :{radius} from cache, create an new instance and add it to cache");
            }
            else
            {
                //找到了就直接使用
                physicsCollider.Value = cache.mainCache;
            }

            entityManager.SetComponentData<PhysicsCollider>(entity, physicsCollider);
        }


        /// <summary>
        /// Sets an absolute radius and center on a sphere collider, keyed by both values.
        /// </summary>
        public unsafe void UpdateSphereCollider(EntityManager entityManager, Entity entity, float radius,float3 center)
        {
            var physicsCollider = entityManager.GetComponentData<PhysicsCollider>(entity);
            var value = physicsCollider.Value;

            if (value.Value.Type != ColliderType.Sphere)
            {
                entityManager.SetComponentData<PhysicsCollider>(entity, physicsCollider);
                return;
            }


            ColliderCacheData cache = null;

            //先寻找缓存，如果找到了，就直接拿旧的缓存来使用
            cache = caches.Find((item) =>
            {
                // Radius and each center component must be within 0.01 of the stored values; for
                // example, 0.5 at (0, 1, 0) matches an entry of 0.505 at (0, 1.005, 0).
                return item.Equal(radius,center);
            });

            if (cache == null)
            {
                //没有找到就直接计算一个新的，并且添加到缓存表中
                var sphereCollider = (SphereCollider*)physicsCollider.ColliderPtr;
                var geometry = sphereCollider->Geometry;

                geometry.Radius = radius;
                geometry.Center = center;

                var newCollider = SphereCollider.Create(geometry, sphereCollider->Filter, sphereCollider->Material);
                physicsCollider.Value = newCollider;

                //添加缓存
                caches.Add(new ColliderCacheData
                    (
                    scaleOrSize: radius, 
                    mainCache: newCollider,
                    center: center
                    ));

                Debug.Log($"No found BlobAssetReference with radius :{radius} from cache, create an new instance and add it to cache");
            }
            else
            {
                //找到了就直接使用
                physicsCollider.Value = cache.mainCache;
            }

            entityManager.SetComponentData<PhysicsCollider>(entity, physicsCollider);
        }

        /// <summary>
        /// Rebuilds the entity's collider with one more layer bit in CollidesWith and returns the
        /// new blob, which is not cached. The collider must be a capsule, because it is read as one
        /// without a type check.
        /// </summary>
        public static unsafe BlobAssetReference<Collider> ChangeCapsuleColliderFilter(ref EntityManager entityManager, Entity entity, int newFilter)
        {
            var physicsCollider = entityManager.GetComponentData<PhysicsCollider>(entity);


            var capsuleCollider = (CapsuleCollider*)physicsCollider.ColliderPtr;
            var collisionFilter = capsuleCollider->Filter;
            // Sets bit newFilter and keeps the existing bits; for example, 3 adds the value 8. A
            // uint shift uses only the low five bits of the count, so 32 wraps to bit 0.
            collisionFilter.CollidesWith |= 1u << newFilter;

            var newCollider = CapsuleCollider.Create(capsuleCollider->Geometry, collisionFilter, capsuleCollider->Material);
            physicsCollider.Value = newCollider;

            entityManager.SetComponentData<PhysicsCollider>(entity, physicsCollider);
            return newCollider;
        }
    }

    /// <summary>
    /// Holds one cached collider blob and the keys it was stored under. Optional keys that are not
    /// given get sentinel values: a NaN center and -1 for id and version.
    /// </summary>
    public class ColliderCacheData
    {
        private readonly float scaleOrSize;
        private readonly float3 center;
        private readonly int id;
        private readonly int version;

        public readonly Dictionary<int, BlobAssetReference<Collider>> compoundCache;
        public BlobAssetReference<Collider> mainCache;

        public float ScaleOrSize { 
            get { return scaleOrSize; } 
        }

        public ColliderCacheData(float scaleOrSize, 
            BlobAssetReference<Collider> mainCache, 
            Dictionary<int, BlobAssetReference<Collider>> compoundCache = null,
            float3? center = null, 
            int? id = null,
            int? version = null
            )
        {
            this.scaleOrSize = scaleOrSize;
            // NaN makes every center comparison in Equal fail, so an entry stored without a center
            // never matches a lookup that passes one.
            this.center = center ?? new float3(float.NaN);
            this.id = id ?? -1;
            this.version = version ?? -1;

            this.mainCache = mainCache;
            this.compoundCache = compoundCache ?? null;
        }

        public enum CacheMode
        {
            None,
            GreaterOrEqual,
            LessOrEqual,
        }

        /// <summary>
        /// Matches when every key the caller passes is close to the stored one; keys the caller
        /// omits are ignored. With the default 0.01 and a stored size of 1.0, None accepts values
        /// strictly between 0.99 and 1.01, GreaterOrEqual accepts 1.0 to 1.01, and LessOrEqual
        /// accepts 0.99 to 1.0.
        /// </summary>
        public bool Equal(float scaleOrSize, float3? center = null, int? id = null,int? version = null, float coefficientCache = 0.01f, CacheMode cacheMode= CacheMode.None)
        {
            float3 deltaV3 = center??new float3(0);

            var deltaScaleSize = scaleOrSize - this.scaleOrSize;

            bool isSizeRangeEqual = cacheMode == CacheMode.None ?
                (math.abs(deltaScaleSize) < coefficientCache) :
                cacheMode == CacheMode.GreaterOrEqual ?
                    deltaScaleSize <= coefficientCache && deltaScaleSize>=0:
                    cacheMode == CacheMode.LessOrEqual ? 
                        -deltaScaleSize <= coefficientCache && -deltaScaleSize >= 0 :
                        false;

            var isCenterV3Equal = center != null ? math.all(math.abs(deltaV3 - this.center) < coefficientCache) : true;
            // For integers, a difference below 0.01 holds only at zero, so id and version must
            // match exactly.
            var isIDEqual = id != null ? math.abs(id.Value- this.id) < coefficientCache: true;
            var isVersionEqual = version != null ? math.abs(version.Value - this.version) < coefficientCache : true;

            return isSizeRangeEqual && isCenterV3Equal && isIDEqual && isVersionEqual;
        }
    }
}
