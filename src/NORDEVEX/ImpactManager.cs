/*
 * Spawns pooled impact and muzzle effects from serialized lists that Awake turns into lookup
 * tables. Each instance goes back to its pool after its lifetime, through a coroutine on this
 * component. It also places an item prefab at every death position held in a native multi-hash map
 * of kills made with a status effect.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Unity.Collections;
using Unity.Mathematics;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// Plays pooled effects: one prefab per impact type and per muzzle, each returned to its pool
    /// after its lifetime.
    /// </summary>
    public class ImpactManager : MonoBehaviour, IImpactSpawner
    {
        [Serializable]
        public struct ImpactPrefab
        {
            public ImpactType impactType;
            public GameObject prefab;
            public float lifetime;
        }

        [Serializable]
        public struct MuzzlePrefab
        {
            public MuzzleID muzzleID;
            public GameObject prefab;
            public float lifetime;
        }

        [SerializeField] private List<ImpactPrefab> impacts = new List<ImpactPrefab>();
        [SerializeField] private List<MuzzlePrefab> muzzles = new List<MuzzlePrefab>();
        [SerializeField] private GameObject killWithStatusItemPrefab;
        [SerializeField] private float defaultLifetime = 1f;

        private readonly Dictionary<ImpactType, ImpactPrefab> _impacts = new Dictionary<ImpactType, ImpactPrefab>();
        private readonly Dictionary<MuzzleID, MuzzlePrefab> _muzzles = new Dictionary<MuzzleID, MuzzlePrefab>();

        private void Awake()
        {
            foreach (var impact in impacts)
            {
                // When an impact type or muzzle ID repeats, the last entry in the list wins.
                _impacts[impact.impactType] = impact;
            }

            foreach (var muzzle in muzzles)
            {
                _muzzles[muzzle.muzzleID] = muzzle;
            }
        }

        public void SpawnImpacts(NativeList<ImpactPoint> impactPoints)
        {
            for (int i = 0; i < impactPoints.Length; i++)
            {
                SpawnImpacts(impactPoints[i]);
            }
        }

        public void SpawnImpacts(ImpactPoint impactPoints)
        {
            if (impactPoints.impactType == ImpactType.None || !_impacts.TryGetValue(impactPoints.impactType, out var impact))
            {
                return;
            }

            // Impact effects always spawn unrotated at the point's location.
            Spawn(impact.prefab, impactPoints.location, Quaternion.identity, impact.lifetime);
        }

        public void SpawnMuzzle(MuzzleID muzzleID, float3 position, quaternion rotation)
        {
            if (muzzleID == MuzzleID.None || !_muzzles.TryGetValue(muzzleID, out var muzzle))
            {
                return;
            }

            Spawn(muzzle.prefab, position, rotation, muzzle.lifetime);
        }

        /// <summary>
        /// One item drops where each enemy killed with a status effect died.
        /// </summary>
        public void SpawnItemByKillWithStatusData(NativeParallelMultiHashMap<int, EnemyKilledData> killWithStatusData)
        {
            if (killWithStatusItemPrefab == null)
            {
                return;
            }

            // The key array repeats a key once per value, so visited makes sure each key's values
            // are walked once; the do-while then visits every value stored under that key.
            var keys = killWithStatusData.GetKeyArray(Allocator.Temp);
            var visited = new HashSet<int>();
            foreach (var key in keys)
            {
                if (!visited.Add(key) || !killWithStatusData.TryGetFirstValue(key, out var killedData, out var iterator))
                {
                    continue;
                }

                do
                {
                    // These items use plain Instantiate, so this class does not pool or release
                    // them.
                    Instantiate(killWithStatusItemPrefab, killedData.position, Quaternion.identity);
                }
                while (killWithStatusData.TryGetNextValue(out killedData, ref iterator));
            }

            // Only the Temp key array is disposed; the map is left to the caller.
            keys.Dispose();
        }

        private void Spawn(GameObject prefab, Vector3 position, Quaternion rotation, float lifetime)
        {
            if (prefab == null)
            {
                return;
            }

            var instance = PoolManager.GetPool(prefab).RetrieveObject(position, rotation);
            // A lifetime of 0 or less falls back to defaultLifetime.
            StartCoroutine(ReleaseAfter(instance, lifetime > 0f ? lifetime : defaultLifetime));
        }

        private IEnumerator ReleaseAfter(GameObject instance, float lifetime)
        {
            // WaitForSeconds counts scaled time, so pausing the game keeps the effects alive
            // longer.
            yield return new WaitForSeconds(lifetime);
            // The instance may have been destroyed in the meantime; Unity's null check then skips
            // the release.
            if (instance != null)
            {
                PoolManager.Release(instance);
            }
        }
    }
}
