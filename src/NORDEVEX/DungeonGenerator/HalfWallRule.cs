/*
 * A wall rule with no overrides, so it emits only WallRuleBase's empty results.
 */
using UnityEngine;

namespace NORDEVEX.DungeonGenerator
{
	public class HalfWallRule : WallRuleBase
	{

	}
}
