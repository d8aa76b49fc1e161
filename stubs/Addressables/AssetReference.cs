// Stand-in for UnityEngine.AddressableAssets.AssetReference and AssetReferenceT<T> (Unity Addressables): a serialized key naming a
// Resources/ path, loaded or instantiated through Addressables. In JSON assets: {"m_AssetGUID": "Prefabs/Hero"}.
using System;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.AddressableAssets
{
    [Serializable]
    public class AssetReference
    {
        [SerializeField] string m_AssetGUID = "";
        [NonSerialized] AsyncOp operation;

        public AssetReference() { }
        public AssetReference(string guid) { m_AssetGUID = guid; }

        public virtual object RuntimeKey => m_AssetGUID ?? "";
        /// <summary>
        /// Any non-empty key counts as valid here, while Addressables also requires the key to
        /// parse as a GUID.
        /// </summary>
        public virtual bool RuntimeKeyIsValid() => !string.IsNullOrEmpty(m_AssetGUID);

        // As in Addressables, a reference loads once until ReleaseAsset; a second load logs an error and gives an invalid handle.
        public virtual AsyncOperationHandle<TObject> LoadAssetAsync<TObject>()
        {
            if (operation != null && !operation.released)
            {
                Debug.LogError("Attempting to load AssetReference that has already been loaded. Handle is exposed through getter OperationHandle");
                return default;
            }
            var handle = Addressables.LoadAssetAsync<TObject>(RuntimeKey);
            operation = handle.op;
            return handle;
        }

        public AsyncOperationHandle OperationHandle => new AsyncOperationHandle(operation);

        public virtual AsyncOperationHandle<GameObject> InstantiateAsync(Vector3 position, Quaternion rotation, Transform parent = null)
            => Addressables.InstantiateAsync(RuntimeKey, position, rotation, parent, true);
        public virtual AsyncOperationHandle<GameObject> InstantiateAsync(Transform parent = null, bool instantiateInWorldSpace = false)
            => Addressables.InstantiateAsync(RuntimeKey, parent, instantiateInWorldSpace, true);

        /// <summary>
        /// This stub only marks the operation released and drops it, while Addressables also frees
        /// the loaded asset through Addressables.Release.
        /// </summary>
        public virtual void ReleaseAsset()
        {
            if (operation == null || operation.released) { Debug.LogWarning("Cannot release a null or unloaded asset."); return; }
            operation.released = true;
            operation = null;
        }

        public virtual void ReleaseInstance(GameObject obj) => Addressables.ReleaseInstance(obj);
    }

    [Serializable]
    public class AssetReferenceT<TObject> : AssetReference where TObject : Object
    {
        public AssetReferenceT(string guid) : base(guid) { }

        public virtual AsyncOperationHandle<TObject> LoadAssetAsync() => LoadAssetAsync<TObject>();
    }
}
