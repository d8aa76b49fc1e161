/*
 * Adds no build step of its own; the inherited BuildData just passes control onward.
 */
using XNode;
namespace NORDEVEX.DungeonGenerator.GeneratorNode
{
    [System.Serializable]
    public class StartBuild : MapGeneratorNodeBase
    {
        public override object GetValue(NodePort port)
        {
            return null;
        }
    }
}
