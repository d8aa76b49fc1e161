/*
 * ScriptableObject asset, created from the CollectorSystem/Condition menu, describing one
 * collector condition with its event type, parameters, achievement text, image, i2Key and an
 * optional override key.
 */
using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX.Collector
{
    [CreateAssetMenu(menuName = "CollectorSystem/Condition")]
    public class Condition : ScriptableObject
    {
        public CollectorEventType eventType;
        public ConditionParameters parameters;
        public string achievementName;
        public string description;
        public Sprite image;
        public string i2Key;

        [Header("Achievement Key Config")]
        public bool isOverrideKeyAchievement;
        public string overrideKeyAchievement;

        /// <summary>
        /// Gives 1 when collectValueSatisfyComparision is set, otherwise targetValue; for example,
        /// targetValue 5 without the flag yields 5.
        /// </summary>
        public virtual int MaxProgress {
            get {
                return parameters.collectValueSatisfyComparision ? 1 : parameters.targetValue;
            }
        }

        /// <summary>
        /// Builds a new one-element list on every read; subclasses can override it.
        /// </summary>
        public virtual List<CollectorEventType> UsedEventTypes {
            get {
                List<CollectorEventType> types = new List<CollectorEventType>();
                types.Add(eventType);
                return types;
            }
        }
    }
}
