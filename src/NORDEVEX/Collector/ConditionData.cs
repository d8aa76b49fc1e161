/*
 * Keeps the runtime state of one collector condition and turns it into a small serializable record
 * for saving. ConditionData joins the condition asset, its unlock reward and material amounts with
 * live progress and unlock flags. Its child and prerequisite links are marked NonSerialized, so
 * Unity serialization does not store them.
 */
using System;
using UnityEngine;

namespace NORDEVEX.Collector
{
    [Serializable]
    public class SerializedCondition
    {
        [SerializeField] public string conditionName;
        [SerializeField] public string parentConditionName;
        [SerializeField] public int progress;
        [SerializeField] public bool unlocked;
    }

    [Serializable]
    public class ConditionData : IConditionData
    {
        [SerializeField]
        public Condition condition;
        [SerializeField]
        public UnlockableScriptableObject unlockItem;

        [SerializeField]
        public int rewardMaterial1;
        [SerializeField]
        public int rewardMaterial2;

        [HideInInspector]
        public CollectorEventHandler handlerObject;

        [NonSerialized]
        public ConditionData[] childrenConditionData;

        [SerializeField]
        public int progress;
        public int sessionProgress;
        public bool isDirty;
        public bool isUnlocked;
        public bool isDisabled;

        [NonSerialized]
        public ConditionData[] prerequisiteConditions;

        /// <summary>
        /// The fallback text keeps the name readable in logs when no handler is assigned.
        /// </summary>
        public string HandlerName => handlerObject != null ? handlerObject.ToString() : "<NO HANDLER>";
        
        /// <summary>
        /// A null array and an empty array both count as having no prerequisite.
        /// </summary>
        public bool HasPrerequisite => prerequisiteConditions != null && prerequisiteConditions.Length > 0;
        
        /// <summary>
        /// Only the condition's name, progress and unlocked flag are copied, and sessionProgress,
        /// isDirty and isDisabled are left out.
        /// </summary>
        public SerializedCondition Serialize()
		{
			return new SerializedCondition
			{
                conditionName = condition.name,
				progress = progress,
				unlocked = isUnlocked
			};
		}

        #region IConditionData

        public bool Unlocked => isUnlocked;

        public Condition Condition => condition;

        public UnlockableScriptableObject UnlockItem => unlockItem;

        #endregion
    }
}
