// Stand-in for UnityEngine.AddressableAssets.Addressables (Unity Addressables): a key is a Resources/ path; loads and instantiations finish at once.
using System.Collections.Generic;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        static readonly HashSet<GameObject> instances = new HashSet<GameObject>(ReferenceEqualityComparer.Instance);

        static Addressables() { Host.ResetHooks.Add(instances.Clear); }

        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key)
            => new AsyncOperationHandle<TObject>(new AsyncOp { result = Load(key, typeof(TObject)) });

        public static AsyncOperationHandle<GameObject> InstantiateAsync(object key, Transform parent = null, bool instantiateInWorldSpace = false, bool trackHandle = true)
        {
            var prefab = (GameObject)Load(key, typeof(GameObject));
            return Track(prefab == null ? null : Object.Instantiate(prefab, parent, instantiateInWorldSpace));
        }

        public static AsyncOperationHandle<GameObject> InstantiateAsync(object key, Vector3 position, Quaternion rotation, Transform parent = null, bool trackHandle = true)
        {
            var prefab = (GameObject)Load(key, typeof(GameObject));
            return Track(prefab == null ? null : Object.Instantiate(prefab, position, rotation, parent));
        }

        public static void Release<TObject>(AsyncOperationHandle<TObject> handle)
        {
            if (!handle.IsValid()) { Debug.LogError("Addressables.Release was called on an invalid handle."); return; }
            // This stub only marks the operation released; Addressables also lowers the asset's
            // reference count and unloads the asset when the count reaches zero.
            handle.op.released = true;
        }

        // Destroys an instance made by InstantiateAsync; false for any other object.
        public static bool ReleaseInstance(GameObject instance)
        {
            if (ReferenceEquals(instance, null) || !instances.Remove(instance)) return false;
            if (instance != null) Object.Destroy(instance);
            return true;
        }

        static Object Load(object key, System.Type type)
        {
            var asset = Resources.Load(key?.ToString() ?? "", type);
            if (asset == null)
                Debug.LogError($"UnityEngine.AddressableAssets.InvalidKeyException: No Location found for Key={key}, Type={type}");
            return asset;
        }

        static AsyncOperationHandle<GameObject> Track(GameObject instance)
        {
            if (instance != null) instances.Add(instance);
            return new AsyncOperationHandle<GameObject>(new AsyncOp { result = instance });
        }
    }
}
