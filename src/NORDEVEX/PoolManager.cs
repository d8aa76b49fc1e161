/*
 * Keeps reusable copies of prefabs so frequently spawned objects are not instantiated and
 * destroyed each time. GetPool creates one Pool per prefab with an increasing ID. Each Pool hands
 * out instances from a stack of released ones, or instantiates a new copy and records it in the
 * shared instance map. Release looks an object up in that map to find its owning pool. All three
 * maps are static and shared by every pool.
 */
using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// One pool of game objects per prefab. Released objects are deactivated and handed out again
    /// by RetrieveObject; an empty pool instantiates a new copy of its prefab.
    /// </summary>
    public static class PoolManager
    {
        private static readonly Dictionary<GameObject, Pool> PoolsByPrefab = new Dictionary<GameObject, Pool>();
        /// <summary>
        /// IDs come from _nextID, start at 0 and are never reused, so GetPool(int) finds any pool
        /// made earlier by GetPool(GameObject).
        /// </summary>
        private static readonly Dictionary<int, Pool> PoolsByID = new Dictionary<int, Pool>();
        /// <summary>
        /// Maps every instance that a pool created or took back to that pool. Release depends on
        /// this map to return objects.
        /// </summary>
        private static readonly Dictionary<GameObject, Pool> PoolsByInstance = new Dictionary<GameObject, Pool>();
        private static int _nextID;

        public static Pool GetPool(GameObject prefab)
        {
            // The prefab reference is the key, so two different prefab assets never share a pool.
            if (!PoolsByPrefab.TryGetValue(prefab, out var pool))
            {
                pool = new Pool(_nextID++, prefab);
                PoolsByPrefab[prefab] = pool;
                PoolsByID[pool.ID] = pool;
            }

            return pool;
        }

        public static Pool GetPool(int id)
        {
            // An unknown ID gives null instead of throwing.
            return PoolsByID.TryGetValue(id, out var pool) ? pool : null;
        }

        /// <summary>
        /// Returns the object to the pool it came from; an object that no pool made is destroyed.
        /// </summary>
        public static void Release(GameObject instance)
        {
            if (instance == null)
            {
                return;
            }

            if (PoolsByInstance.TryGetValue(instance, out var pool))
            {
                pool.ReleaseObject(instance);
            }
            else
            {
                Object.Destroy(instance);
            }
        }

        public class Pool
        {
            private readonly GameObject _prefab;
            private readonly Stack<GameObject> _available = new Stack<GameObject>();

            public int ID { get; }

            public Pool(int id, GameObject prefab)
            {
                ID = id;
                _prefab = prefab;
            }

            public GameObject RetrieveObject()
            {
                // The shorter overloads default to the prefab's own position and rotation and to
                // no parent.
                return RetrieveObject(_prefab.transform.position, _prefab.transform.rotation, null);
            }

            public GameObject RetrieveObject(Vector3 position)
            {
                return RetrieveObject(position, _prefab.transform.rotation, null);
            }

            public GameObject RetrieveObject(Vector3 position, Quaternion rotation)
            {
                return RetrieveObject(position, rotation, null);
            }

            public GameObject RetrieveObject(Vector3 position, Quaternion rotation, Transform parent)
            {
                // Entries are popped until a live one is found. If none survive, a new copy is
                // made below.
                while (_available.Count > 0)
                {
                    var instance = _available.Pop();
                    // Objects destroyed with their scene while pooled are dropped.
                    if (instance == null)
                    {
                        // A destroyed object compares equal to null through Unity's overloaded ==,
                        // which is how this check catches it.
                        PoolsByInstance.Remove(instance);
                        continue;
                    }

                    // With a null parent, a reused object is moved back to the scene root.
                    instance.transform.SetParent(parent);
                    instance.transform.SetPositionAndRotation(position, rotation);
                    instance.SetActive(true);
                    return instance;
                }

                var created = Object.Instantiate(_prefab, position, rotation, parent);
                // New copies are recorded at once, so Release can return them here on their first
                // release.
                PoolsByInstance[created] = this;
                return created;
            }

            public void ReleaseObject(GameObject instance)
            {
                // Contains makes a second release of the same object harmless. It is a linear scan
                // of the stack.
                if (instance == null || _available.Contains(instance))
                {
                    return;
                }

                // Release only reaches this method for objects already in the map. Calling
                // ReleaseObject directly also records an object the pool didn't make.
                PoolsByInstance[instance] = this;
                instance.SetActive(false);
                _available.Push(instance);
            }
        }
    }
}
