/*
 * Keeps lists of DOTween tweeners and sequences so they can be killed together when a run ends.
 * All three lists are killed and cleared on the game state provider's OnRunEnd event, and the
 * third can also be killed on demand through HandleCleanTween. Each add method first kills and
 * removes entries that have completed, so a list holds only unfinished tweens plus the new one.
 */
using NORDEVEX;
using DG.Tweening;
using DG.Tweening.Core;
using System.Collections.Generic;
using UnityEngine;
using VContainer;

namespace NORDEVEX
{
    public class DOTweenECSCleaner : MonoBehaviour, IDOTweenECSCleaner
    {
        private List<Tweener> _listTweenClean = new List<Tweener>();
        private List<Sequence> _listSequence = new List<Sequence>();
        private List<Tweener> _listHandleCleaner = new List<Tweener>();
        
        private IGameStateProvider _gameStateProvider;

        void Awake()
        {
            _gameStateProvider = CoreLifetimeScope.SharedContainer.Resolve<IGameStateProvider>();
            // The handler is removed in OnDestroy so the provider stops calling into this
            // component once it is gone.
            _gameStateProvider.OnRunEnd += Clean;
        }

        void OnDestroy()
        {
            if (_gameStateProvider != null)
            {
                _gameStateProvider.OnRunEnd -= Clean;
            }
            _listTweenClean.Clear();
            _listSequence.Clear();
        }

        private void Clean()
        {
            for (int i = 0; i < _listTweenClean.Count; i++)
            {
                _listTweenClean[i].Kill();
            }
            _listTweenClean.Clear();
            for (int i = 0; i < _listSequence.Count; i++)
            {
                _listSequence[i].Kill();
            }
            _listSequence.Clear();
            HandleCleanTween();
        }

        /// <summary>
        /// Explicit interface implementation, so this is callable only through an
        /// IDOTweenECSCleaner reference.
        /// </summary>
        void IDOTweenECSCleaner.AddCleanDoTween(Tweener tweener)
        {
            // The index steps back after each removal so the entry that shifts into slot i is
            // still checked. Example: with [done, done, live], both completed entries are killed
            // and removed, leaving [live] before the new tweener is appended.
            for (int i = 0; i < _listTweenClean.Count; i++)
            {
                Tweener cleaner = _listTweenClean[i];
                if (cleaner.IsComplete())
                {
                    cleaner.Kill();
                    _listTweenClean.RemoveAt(i);
                    i--;
                }
            }
            _listTweenClean.Add(tweener);
        }

        void IDOTweenECSCleaner.AddCleanSequence(Sequence sequence)
        {
            for (int i = 0; i < _listSequence.Count; i++)
            {
                Sequence cleaner = _listSequence[i];
                if (cleaner.IsComplete())
                {
                    cleaner.Kill();
                    _listSequence.RemoveAt(i);
                    i--;
                }
            }
            _listSequence.Add(sequence);
        }

        public void AddHandleCleanTween(Tweener tweener)
        {
            for (int i = 0; i < _listHandleCleaner.Count; i++)
            {
                Tweener cleaner = _listHandleCleaner[i];
                if (cleaner.IsComplete())
                {
                    cleaner.Kill();
                    _listHandleCleaner.RemoveAt(i);
                    i--;
                }
            }
            _listHandleCleaner.Add(tweener);
        }

        /// <summary>
        /// Kills every tweener added through AddHandleCleanTween and empties the list; Clean also
        /// calls this at run end.
        /// </summary>
        public void HandleCleanTween()
        {
            if (_listHandleCleaner.Count > 0)
            {
                for (int i = 0; i < _listHandleCleaner.Count; i++)
                {
                    _listHandleCleaner[i].Kill();
                }
                _listHandleCleaner.Clear();
            }
        }
    }
}
