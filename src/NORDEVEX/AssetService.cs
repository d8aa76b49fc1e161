/*
 * Wraps Addressables loads and keeps every handle in a dictionary so that assets are loaded once
 * and released together. Enemy prefabs go through two steps: LoadEnemyAssets only fills
 * _pendingEnemies, and StartLoading loads them synchronously into _enemyHandles. Modification data
 * and temporary prefabs are cached by RuntimeKey and reloaded if their handle has become invalid.
 * FlushTemporary releases only the temporary set, while ReleaseResouces releases everything.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace NORDEVEX
{
    /// <summary>
    /// Loads and keeps the game's addressable assets. Enemy prefabs are queued by LoadEnemyAssets
    /// (key "Enemies/{EnemyID}") and loaded by StartLoading; assets loaded temporarily live until
    /// FlushTemporary, the rest until ReleaseResouces.
    /// </summary>
    public class AssetService
    {
        private const string EnemyKeyFormat = "Enemies/{0}";

        /// <summary>
        /// Enemies queued but not yet loaded. The list is empty after StartLoading and
        /// ReleaseResouces.
        /// </summary>
        private readonly List<EnemyID> _pendingEnemies = new List<EnemyID>();
        private readonly Dictionary<EnemyID, AsyncOperationHandle<GameObject>> _enemyHandles =
            new Dictionary<EnemyID, AsyncOperationHandle<GameObject>>();
        private readonly Dictionary<object, AsyncOperationHandle<CharacterModificationData>> _modificationHandles =
            new Dictionary<object, AsyncOperationHandle<CharacterModificationData>>();
        private readonly Dictionary<object, AsyncOperationHandle<GameObject>> _temporaryHandles =
            new Dictionary<object, AsyncOperationHandle<GameObject>>();

        /// <summary>
        /// This is true only between a LoadEnemyAssets call that queued something and the next
        /// StartLoading.
        /// </summary>
        public bool IsLoading => _pendingEnemies.Count > 0;

        /// <summary>
        /// Queues the enemies of the set that the manifest knows; nothing is loaded until
        /// StartLoading.
        /// </summary>
        public void LoadEnemyAssets(EnemyManifest enemyManifest, HashSet<EnemyID> enemyIDs)
        {
            foreach (var enemyID in enemyIDs)
            {
                // An enemy is skipped when the manifest has no data for it, when it is already
                // loaded, or when it is already queued, so repeated calls never load an enemy
                // twice.
                if (enemyManifest.GetData(enemyID) == null || _enemyHandles.ContainsKey(enemyID) ||
                    _pendingEnemies.Contains(enemyID))
                {
                    continue;
                }

                _pendingEnemies.Add(enemyID);
            }
        }

        public void StartLoading()
        {
            foreach (var enemyID in _pendingEnemies)
            {
                // The key is the enemy's enum name placed in "Enemies/{0}".
                var handle = Addressables.LoadAssetAsync<GameObject>(string.Format(EnemyKeyFormat, enemyID));
                // WaitForCompletion blocks until the asset is loaded, so each enemy is ready as
                // soon as this call returns.
                handle.WaitForCompletion();
                if (handle.IsValid() && handle.Result != null)
                {
                    _enemyHandles[enemyID] = handle;
                }
                else
                {
                    // A failed load is only logged. The enemy is not stored, so TryGetEnemyPrefab
                    // returns false for it.
                    Debug.LogWarning($"[AssetService] No prefab for enemy {enemyID}");
                }
            }

            // The queue is cleared after the loop, because removing items from a list during
            // foreach throws.
            _pendingEnemies.Clear();
        }

        public bool TryGetEnemyPrefab(EnemyID enemyID, out GameObject prefab)
        {
            prefab = null;
            // An invalid handle is treated like a missing one, which yields a null prefab and
            // false.
            if (_enemyHandles.TryGetValue(enemyID, out var handle) && handle.IsValid())
            {
                prefab = handle.Result;
            }

            return prefab != null;
        }

        /// <summary>
        /// Loaded once per character and kept until ReleaseResouces.
        /// </summary>
        public CharacterModificationData LoadModificationData(CharacterData characterData)
        {
            var reference = characterData.modificationData;
            var key = reference.RuntimeKey;
            // The cache is keyed by RuntimeKey, so characters that share one reference share one
            // handle. An invalid cached handle is loaded again.
            if (!_modificationHandles.TryGetValue(key, out var handle) || !handle.IsValid())
            {
                handle = reference.LoadAssetAsync<CharacterModificationData>();
                handle.WaitForCompletion();
                _modificationHandles[key] = handle;
            }

            return handle.Result;
        }

        /// <summary>
        /// Loads a prefab that is needed only until the next entity clean-up.
        /// </summary>
        public GameObject LoadTemporarily(AssetReference assetReference)
        {
            var key = assetReference.RuntimeKey;
            // Repeated requests for the same key return the cached result until FlushTemporary
            // runs.
            if (!_temporaryHandles.TryGetValue(key, out var handle) || !handle.IsValid())
            {
                handle = Addressables.LoadAssetAsync<GameObject>(key);
                handle.WaitForCompletion();
                _temporaryHandles[key] = handle;
            }

            return handle.Result;
        }

        public void FlushTemporary()
        {
            foreach (var handle in _temporaryHandles.Values)
            {
                if (handle.IsValid()) Addressables.Release(handle);
            }

            // The dictionary is cleared after releasing, so a later FlushTemporary cannot release
            // the same handles again.
            _temporaryHandles.Clear();
        }

        public void ReleaseResouces()
        {
            // Temporary handles are released first, then enemies and modification data. All three
            // collections end up empty.
            FlushTemporary();

            foreach (var handle in _enemyHandles.Values)
            {
                if (handle.IsValid()) Addressables.Release(handle);
            }

            foreach (var handle in _modificationHandles.Values)
            {
                if (handle.IsValid()) Addressables.Release(handle);
            }

            _enemyHandles.Clear();
            _modificationHandles.Clear();
            _pendingEnemies.Clear();
        }
    }
}
