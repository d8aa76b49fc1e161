/*
 * Base wall rule: it can always be selected and returns empty lists from both transform methods.
 */
using System.Collections.Generic;

namespace NORDEVEX.DungeonGenerator
{
	public class WallRuleBase : PropRuleBase
	{
		public override bool CanSelect(FinalizeData finalizeData)
		{
			return true;
		}

        /// <summary>
        /// Generic placement yields nothing; wall output comes from overrides of
        /// GetWallTransformRule.
        /// </summary>
        public override void GetTransformRule(PropData propData, ref FinalizeData finalizeData, URandom uRandom, out List<PropTransformData> propTransformData)
        {
            propTransformData = new List<PropTransformData>();
        }

		public virtual void GetWallTransformRule(WallData wallData, PropData propData, ref FinalizeData finalizeData, URandom uRandom, out List<PropTransformData> propTransformData)
		{
			propTransformData = new List<PropTransformData>();
		}
	}
}
