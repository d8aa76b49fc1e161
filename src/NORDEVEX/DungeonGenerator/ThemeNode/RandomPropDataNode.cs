/*
 * Graph node that chooses one PropData from the PropDataNodes wired into its enter port.
 */
using XNode;

namespace NORDEVEX.DungeonGenerator.ThemeNode
{
    [System.Serializable]
    public class RandomPropDataNode : Node
    {
        [Input] public DungeonGenerator.GeneratorNode.Empty enter;
        [Output] public PropData output;
        public PropData propData;
        public PropData RandomPropData()
        {
            var list = GetAllPropData();
            // No PropDataNode inputs yields default(PropData), one input is returned directly, and
            // two or more pick with Random.Range, whose upper bound is exclusive, giving an index
            // from 0 to Count-1.
            if (list.Count == 0)
            {
                return default(PropData);
            }
            if (list.Count == 1)
            {
                return list[0];
            }
            int rd = UnityEngine.Random.Range(0, list.Count);
            // output, and so GetValue, changes only on this multi-input path.
            output = list[rd];
            return list[rd];
        }
        public System.Collections.Generic.List<PropData> GetAllPropData()
        {
            System.Collections.Generic.List<PropData> result = new System.Collections.Generic.List<PropData>();
            System.Collections.Generic.List<NodePort> port = GetPort("enter").GetConnections();
            if (port.Count > 0)
            {
                foreach (NodePort item in port)
                {
                    // Inputs that are not PropDataNodes are ignored.
                    if (item.node is PropDataNode propDataNode)
                    {
                        result.Add(propDataNode.propData);
                    }
                }
            }
            return result;
        }
        public override object GetValue(NodePort port)
        {
            return output;
        }
    }

}
