/*
 * Empty xNode NodeGraph subclass that the editor can create as an asset.
 */
using UnityEngine;
using XNode;

namespace NORDEVEX.DungeonGenerator
{
    [CreateAssetMenu(fileName = "MapGeneratorGraph", menuName = "Map Generator Graph /Dungeon Generator Graph")]
    public class MapGeneratorGraph : NodeGraph
    {

    }
}
