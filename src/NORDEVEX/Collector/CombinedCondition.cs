using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX.Collector
{
    /// <summary>
    /// A condition met when all its children are met. Its description holds {0}, {1}, ... for the
    /// children's descriptions; each child is one step of progress.
    /// </summary>
    [CreateAssetMenu(menuName = "CollectorSystem/CombinedCondition")]
    public class CombinedCondition : Condition
    {
        public Condition[] childrenConditions;

        public override int MaxProgress {
            get {
                return childrenConditions != null ? childrenConditions.Length : 0;
            }
        }

        public override List<CollectorEventType> UsedEventTypes {
            get {
                List<CollectorEventType> types = new List<CollectorEventType>();
                if (childrenConditions == null) return types;
                foreach (var child in childrenConditions) {
                    foreach (var type in child.UsedEventTypes) {
                        if (!types.Contains(type)) {
                            types.Add(type);
                        }
                    }
                }
                return types;
            }
        }
    }
}
