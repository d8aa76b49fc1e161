/*
 * Declares unlock checks for items, characters and features, a list of locked conditions, and
 * checks by condition or event type. ProcessEvent feeds it CollectorEvents.
 */
using System.Collections.Generic;
using NORDEVEX.Collector;

namespace NORDEVEX
{
    public interface IUnlockStatusProvider
    {
        /// <summary>
        /// Besides the returned bool, isReward is set as an out value.
        /// </summary>
        bool IsItemUnlocked(UnlockableScriptableObject item, out bool isReward);
        void ProcessEvent(CollectorEvent collectorEvent);
        bool IsCharacterUnlocked(CharacterData characterData);
        bool IsFeatureUnlocked(FeatureID feature);
        List<IConditionData> LockedConditions { get; }
        bool HasUncompletedCondition(CollectorEventType eventType);
        bool CheckPrerequisiteUnlockCondition(IConditionData cond);
    }
}
