/*
 * Base for decor rules. It can be selected for any room, and both the general transform rule and
 * the decor-specific one return empty placement lists until a subclass overrides them.
 */
namespace NORDEVEX.DungeonGenerator
{
    using System.Collections.Generic;
    using UnityEngine;

    public class DecorRuleBase : PropRuleBase
    {
        public override bool CanSelect(FinalizeData finalizeData)
        {
            return true;
        }

        /// <summary>
        /// Decor subclasses produce placements through GetDecorTransformRule, so this general path
        /// stays empty unless it is overridden.
        /// </summary>
        public override void GetTransformRule(PropData propData, ref FinalizeData finalizeData, URandom uRandom, out List<PropTransformData> propTransformData)
        {
            propTransformData = new List<PropTransformData>();
        }

        public virtual void GetDecorTransformRule(PropData propData, ref FinalizeData finalizeData, URandom uRandom, out List<PropTransformData> propTransformData)
        {
            propTransformData = new List<PropTransformData>();
        }
    }
}
