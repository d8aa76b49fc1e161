/*
 * Shows achievement-completed popups one at a time through a single popup instance. Completions
 * reported by CollectorManager are queued. The next one is shown at once if the popup is idle,
 * otherwise when the popup's OnCompletedShow callback arrives. The queue is static, so pending
 * entries are kept even if this component is destroyed.
 */
using NORDEVEX.Collector;
using NORDEVEX.UI;
using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    public class CompletedAchievementManager : MonoBehaviour
    {
        private bool _initialized;

        [SerializeField] private UICompletedAchievement completedAchievementPrefab;
        [SerializeField] private Transform _rootTransform;

        private UICompletedAchievement _completedAchievement;

        /// <summary>
        /// Static, so it is shared by all instances and keeps its entries beyond the lifetime of
        /// any one manager.
        /// </summary>
        private static Queue<ConditionData> displayQueue = new Queue<ConditionData>();
        private void Awake()
        {
            Initialization();
        }
        private void Initialization()
        {
            // Guards against a second popup being created or the handlers being added twice.
            if (_initialized)
                return;
            _initialized = true;

            if(_completedAchievement == null)
            {
                _completedAchievement = Instantiate(completedAchievementPrefab, _rootTransform);
            }


            CollectorManager.Instance.OnShowCompletedAchievement += ShowCompletedAchievement;
            _completedAchievement.OnCompletedShow += CompleteDisplay;
        }

        private void ShowCompletedAchievement(ConditionData condData)
        {
            displayQueue.Enqueue(condData);

            // A popup already showing takes this entry later, through CompleteDisplay.
            if (displayQueue.Count > 0 && !_completedAchievement.IsShowing)
            {
                DisplayNextInQueue();
            }
        }

        private void DisplayNextInQueue()
        {
            if (displayQueue.Count == 0)
                return;

            var nextCondData = displayQueue.Dequeue();

            // If the popup has been destroyed, the dequeued entry and every pending one are
            // dropped.
            if (_completedAchievement == null)
            {
                displayQueue.Clear();
                return;
            }

            _completedAchievement.Show(nextCondData);
        }

        public void CompleteDisplay(ConditionData obj)
        {
            // Each finished popup pulls the next entry, so the queue drains one popup after
            // another until it is empty.
            if(displayQueue.Count > 0)
            {
                DisplayNextInQueue();
            }
        }

        private void OnDestroy()
        {
            CollectorManager.Instance.OnShowCompletedAchievement -= ShowCompletedAchievement;
            if (_completedAchievement != null)
            {
                _completedAchievement.OnCompletedShow -= CompleteDisplay;
            }
        }
    }
}
