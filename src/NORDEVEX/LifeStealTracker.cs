/*
 * Heals the character through life steal while limiting how often it can happen. Attempts closer
 * together than lifeStealMinimumTimeDistance are refused. A rolling one-second window of accepted
 * attempts caps them at maxLifeStealsPerSecond. Both records are cleared on each level load.
 */
using System.Collections.Generic;

using Unity.Collections;
using UnityEngine;
using VContainer;

namespace NORDEVEX
{
    public class LifeStealTracker : MonoBehaviour
    {
        [SerializeField] private int maxLifeStealsPerSecond = 10;
        [SerializeField] private float lifeStealPerHit = 1;
        [SerializeField] private float lifeStealMinimumTimeDistance = 0.1f; //between two damage number inspection
        private ILevelSpawner _levelSpawner;
        private ICharacterActor _characterActor;

        private ISoundPlayer _soundPlayer;
        
        private void Awake()
        {
            _levelSpawner = CoreLifetimeScope.SharedContainer.Resolve<ILevelSpawner>();
            _characterActor = CoreLifetimeScope.SharedContainer.Resolve<ICharacterActor>();
            _soundPlayer = CoreLifetimeScope.SharedContainer.Resolve<ISoundPlayer>();
            _levelSpawner.eventLoadLevel += Reset;
        }

        float _lastTime = 0;
        List<float> _timestamps = new();
        
        void Reset()
        {
            _lastTime = 0;
            _timestamps.Clear();
        }

        /// <returns>If life stole a round</returns>
        public bool TryLifeSteal(NativeParallelHashSet<LifeStealData> lifeStealData, out int instancedItemID)
        {
            var now = Time.time;
            // A refused attempt is not recorded, so it does not count toward the per-second cap.
            if (now < _lastTime + lifeStealMinimumTimeDistance)
            {
                instancedItemID = -1;
                return false;
            }
            
            var lastSecond = now - 1;
            // Walks backwards so that RemoveAt does not shift entries that have not been checked
            // yet.
            for (int i = _timestamps.Count - 1; i >= 0; i--)
            {
                if (_timestamps[i] < lastSecond)
                {
                    _timestamps.RemoveAt(i);
                }
            }

            if (_timestamps.Count < maxLifeStealsPerSecond)
            {
                _lastTime = now;
                // The attempt is recorded before healing, so an attempt whose heal fails still
                // uses up a slot.
                _timestamps.Add(_lastTime);
                if(_characterActor.RestoreHealthpoint(lifeStealPerHit, false, true, HealthRestorationSource.LifeStealPassive))
                {
                    _soundPlayer.PlayThrottledSFXSound(GameSoundID.LifeStealSuccessNoFanfare);
                    instancedItemID = -1;
                    // Picks one random entry from the set to report which item instance triggered
                    // the steal. With an empty set, Range(0, 0) returns 0, the loop finds nothing,
                    // and the ID stays -1.
                    int randomIndex = Random.Range(0, lifeStealData.Count());
                    var counter = 0;
                    foreach (var data in lifeStealData)
                    {
                        if (counter == randomIndex)
                        {
                            instancedItemID = data.instanceID;
                            break;
                        }
                        counter++;
                    }
                            
                    return true;
                }
                
            }
            
            instancedItemID = -1;

            return false;
        }

    }
}
