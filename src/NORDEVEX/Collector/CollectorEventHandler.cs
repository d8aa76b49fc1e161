/*
 * Holds the conditions registered for a single event type. For each incoming event it skips
 * conditions that are met, disabled or whose prerequisites are still locked, checks the event
 * against the condition's filters, and folds the event value into its progress. Progress is a
 * running sum, a running maximum or a 0/1 comparison flag, always capped at MaxProgress. Met
 * conditions are only collected here; the caller marks them unlocked, so a condition stays
 * eligible until the caller has done so.
 */
using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX.Collector
{
    /// <summary>
    /// Advances the conditions that listen to one event type. CollectorManager keeps one handler
    /// per type; a combined condition's children are handled, the parent itself has no handler.
    /// </summary>
    public class CollectorEventHandler
    {
        public readonly CollectorEventType eventType;
        private readonly List<ConditionData> _conditions = new List<ConditionData>();

        public CollectorEventHandler(CollectorEventType eventType)
        {
            this.eventType = eventType;
        }

        public void Add(ConditionData data)
        {
            _conditions.Add(data);
            // A condition listening to several event types keeps the last handler it was added to.
            data.handlerObject = this;
        }

        /// <summary>
        /// True while one of the conditions can still progress.
        /// </summary>
        public bool HasUncompleted()
        {
            foreach (var data in _conditions)
            {
                // Disabled conditions never count as able to progress.
                if (!data.isUnlocked && !data.isDisabled)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Adds the conditions that the event completes to completed.
        /// </summary>
        public void Handle(CollectorEvent collectorEvent, List<ConditionData> completed)
        {
            foreach (var data in _conditions)
            {
                // Prerequisites are checked on every event, so a condition only starts counting
                // once they are unlocked; earlier events are not counted afterwards.
                if (data.isUnlocked || data.isDisabled || !PrerequisitesMet(data))
                {
                    continue;
                }
                if (Advance(data, collectorEvent))
                {
                    completed.Add(data);
                }
            }
        }

        public static bool PrerequisitesMet(ConditionData data)
        {
            if (!data.HasPrerequisite)
            {
                return true;
            }
            // Every prerequisite must be unlocked; an empty array passes.
            foreach (var prerequisite in data.prerequisiteConditions)
            {
                if (!prerequisite.isUnlocked)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Single-run and single-floor conditions count in sessionProgress, which is reset when the
        /// run or floor starts, and must reach MaxProgress there; progress keeps the best session.
        /// Returns true when the condition is met.
        /// </summary>
        private static bool Advance(ConditionData data, CollectorEvent collectorEvent)
        {
            var parameters = data.condition.parameters;
            if (!Matches(parameters, collectorEvent))
            {
                return false;
            }

            bool inSession = parameters.requireCompleteInSingleRun || parameters.requireCompleteInSingleFloor;
            int current = inSession ? data.sessionProgress : data.progress;
            int next;
            if (parameters.collectValueSatisfyComparision)
            {
                // Comparison mode sets 1 on a passing value and otherwise keeps the current value,
                // e.g. target 100 with Greater: 150 gives 1 and 50 leaves it as it was.
                next = Compare(collectorEvent.value, parameters.targetValue, parameters.valueComparator) ? 1 : current;
            }
            else if (parameters.collectMaxValue)
            {
                next = Mathf.Max(current, collectorEvent.value);
            }
            else
            {
                next = current + collectorEvent.value;
            }
            // Capped at the maximum, e.g. current 8 plus value 5 with a maximum of 10 gives 10.
            next = Mathf.Min(next, data.condition.MaxProgress);

            if (inSession)
            {
                data.sessionProgress = next;
                // The session counter keeps the raw value, while progress keeps the best session:
                // with progress 7 and a session at 3, progress stays 7.
                next = Mathf.Max(data.progress, next);
            }
            // Marked dirty only on a real change, so an event that changes nothing does not make
            // SaveIfDirty write.
            if (next != data.progress)
            {
                data.progress = next;
                data.isDirty = true;
            }
            // A session condition must reach the maximum within one session; a saved progress at
            // the maximum from an earlier session is not enough.
            return (inSession ? data.sessionProgress : data.progress) >= data.condition.MaxProgress;
        }

        private static bool Matches(ConditionParameters parameters, CollectorEvent collectorEvent)
        {
            // Each filter applies only when its require flag is set; an event passes a condition
            // with no flags.
            if (parameters.requireCharacter && parameters.characterID != collectorEvent.characterID)
            {
                return false;
            }
            if (parameters.requireWeaponTag && parameters.itemTag != collectorEvent.itemTag)
            {
                return false;
            }
            if (parameters.requireItemId && parameters.itemID != collectorEvent.itemID)
            {
                return false;
            }
            if (parameters.requireRarity && parameters.itemRarity != collectorEvent.itemRarity)
            {
                return false;
            }
            return true;
        }

        private static bool Compare(int value, int target, ConditionValueCompareOperator comparator)
        {
            switch (comparator)
            {
                case ConditionValueCompareOperator.Greater: return value > target;
                case ConditionValueCompareOperator.LessEqual: return value <= target;
                case ConditionValueCompareOperator.Less: return value < target;
                case ConditionValueCompareOperator.Equal: return value == target;
                // Covers GreaterEqual and any value not listed above.
                default: return value >= target;
            }
        }

        public override string ToString()
        {
            return $"CollectorEventHandler({eventType})";
        }
    }
}
