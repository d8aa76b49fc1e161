/*
 * An empty xNode graph type that designers create as an asset.
 */
using UnityEngine;
using XNode;

namespace NORDEVEX.DungeonGenerator
{
	[System.Serializable]
	[CreateAssetMenu(fileName = "DungeonThemeGraph", menuName = "Map Generator Graph /Dungeon Theme Graph")]
	public class DungeonThemeGraph : NodeGraph { }
}
