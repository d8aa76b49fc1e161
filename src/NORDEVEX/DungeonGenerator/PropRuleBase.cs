/*
 * Base for prop placement rules: subclasses decide whether they can be selected and emit
 * transforms. They share one floor obstacle lookup.
 */
using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX.DungeonGenerator
{
	public abstract class PropRuleBase : ScriptableObject
	{
		public abstract bool CanSelect(FinalizeData finalizeData);

		public abstract void GetTransformRule(PropData propData, ref FinalizeData finalizeData, URandom uRandom, out List<PropTransformData> propTransformData);

        /// <summary>
        /// Returns the room's own obstacle list for a main room that has one, otherwise a new empty
        /// list, so callers can always call Contains.
        /// </summary>
        public virtual List<Vector2Int> GetCellObstacle(FinalizeData finalizeData)
        {
            if (finalizeData is MainRoomFinalizeData data)
            {
                if(data.CellFloorObstacle != null)
                    return data.CellFloorObstacle;
            }
            return new List<Vector2Int>();
        }
	}
}
