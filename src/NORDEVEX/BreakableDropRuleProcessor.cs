using System;
using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// Decides what a broken breakable drops: a weighted pick among the drop rules, and each
    /// type's prop, attract distance and rotation.
    /// </summary>
    public class BreakableDropRuleProcessor : MonoBehaviour, IBreakableEntityProvider
    {
        [Serializable]
        public struct DropRule
        {
            public BreakableEntityType entityType;
            public float weight;
        }

        [SerializeField] private List<DropRule> dropRules = new List<DropRule>();
        [SerializeField] private List<BreakablePropID> breakableProps = new List<BreakablePropID>();

        private URandom _random;

        private void Awake()
        {
            _random = URandom.CreateSeeded();
        }

        /// <summary>
        /// Picks by weight; rules of weight 0 or less never drop. With no rule it gives Random.
        /// </summary>
        public BreakableEntityType GetRandomType()
        {
            float total = 0f;
            foreach (var rule in dropRules)
            {
                if (rule.weight > 0f) total += rule.weight;
            }

            if (total <= 0f)
            {
                return BreakableEntityType.Random;
            }

            _random ??= URandom.CreateSeeded();
            float roll = _random.NextFloat(0f, total);
            BreakableEntityType last = BreakableEntityType.Random;
            foreach (var rule in dropRules)
            {
                if (rule.weight <= 0f) continue;
                last = rule.entityType;
                if (roll < rule.weight) return rule.entityType;
                roll -= rule.weight;
            }

            return last;
        }

        /// <summary>
        /// 0 when the type has no entry, so the prop keeps its own attract distance.
        /// </summary>
        public float GetAttractDistance(BreakableEntityType breakableEntityType)
        {
            return GetBreakableEntityTypeData(breakableEntityType).attractDistance;
        }

        public BreakablePropID GetBreakableEntityTypeData(BreakableEntityType breakableEntityType)
        {
            foreach (var prop in breakableProps)
            {
                if (prop.entityType == breakableEntityType) return prop;
            }

            return new BreakablePropID { propID = EntityPropID.None, entityType = breakableEntityType, rotation = Quaternion.identity };
        }
    }
}
