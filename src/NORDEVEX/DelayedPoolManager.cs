/*
 * Keeps a list of objects with the game time each one is due, and each Update returns the objects
 * whose time has passed to PoolManager. The instance is created on first access on its own
 * GameObject that survives scene loads.
 */
using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// Releases game objects to their pool after a delay in game time.
    /// </summary>
    public class DelayedPoolManager : MonoBehaviour
    {
        private static DelayedPoolManager _instance;

        private readonly List<(GameObject instance, float releaseTime)> _pending = new List<(GameObject, float)>();

        public static DelayedPoolManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new GameObject(nameof(DelayedPoolManager)).AddComponent<DelayedPoolManager>();
                    DontDestroyOnLoad(_instance.gameObject);
                }

                return _instance;
            }
        }

        public void AddToPoolLater(GameObject instance, float delay)
        {
            // Time.time is scaled game time, so pausing delays the release; a delay of 0 or less
            // releases on the next Update.
            _pending.Add((instance, Time.time + delay));
        }

        private void Update()
        {
            // Walking backwards lets RemoveAt run without skipping the next entry.
            for (var i = _pending.Count - 1; i >= 0; i--)
            {
                if (_pending[i].releaseTime <= Time.time)
                {
                    var instance = _pending[i].instance;
                    _pending.RemoveAt(i);
                    PoolManager.Release(instance);
                }
            }
        }
    }
}
