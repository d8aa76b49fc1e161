/*
 * Graph node that groups the PropData of one PropID for a theme, gathering it from whatever is
 * wired into its enter port.
 */
using System.Collections.Generic;
using System.Linq;
using XNode;

namespace NORDEVEX.DungeonGenerator.ThemeNode
{
    public class ThemeContainerNode : XNode.Node
    {
        public bool IsWallProp => propID == PropID.Wall || propID == PropID.WallDeep;

        public string name;
        [Output(dynamicPortList = true)] public PropID propID;
        public bool isTrap;
        public Side wallSide;
        public string note;
        [Input] public DungeonGenerator.GeneratorNode.Empty enter;
        public List<PropData> propData;
        public List<PropData> GetAllPropData()
        {
            List<PropData> listPropData = new List<PropData>();
            // Each connection adds by node type: one PropData from a PropDataNode, one random pick
            // from a RandomPropDataNode, the full list of a group node; other node types add
            // nothing.
            List<NodePort> port = GetPort("enter").GetConnections();
            if (port.Count > 0)
            {
                foreach (NodePort item in port)
                {
                    if (item.node is PropDataNode propDataNode)
                    {
                        listPropData.Add(propDataNode.propData);
                    }
                    else if (item.node is RandomPropDataNode randomPropDataNode)
                    {
                        // The pick is re-rolled on every call and can be default(PropData) when
                        // that node has no inputs.
                        listPropData.Add(randomPropDataNode.RandomPropData());
                    }
                    else if (item.node is RandomGroupPropDataNode randomGroupPropDataNode)
                    {
                        listPropData.AddRange(randomGroupPropDataNode.GetAllPropData());
                    }
                    else if (item.node is GroupPropDataNode groupPropDataNode)
                    {
                        listPropData.AddRange(groupPropDataNode.GetAllPropData());
                    }
                }
            }
            // The stable sort keeps connection order among equal priorities.
            SortListByPriority(ref listPropData);
            return listPropData;
        }
        private void SortListByPriority(ref List<PropData> propData)
        {
            List<PropData> _cacheList = propData.OrderBy(data => data.priority).ToList();
            propData = _cacheList;
        }
        public override object GetValue(NodePort port)
        {
            // Each read rebuilds the list and caches it in the propData field, so random members
            // can differ between reads.
            propData = GetAllPropData();
            return propData;
        }
    }
}
