// Stand-in for XNode.NodeGraph (xNode, Siccity): a ScriptableObject holding nodes; on load it links the nodes' port connections.
// JSON form (Resources/): {"type": "MyGraph", "fields": {"nodes": [
//     {"type": "NodeA", "fields": {..., "ports": [{"fieldName": "exit", "connections": [{"node": 1, "fieldName": "enter"}]}]}},
//     {"type": "NodeB", "fields": {...}} ]}}
// Nodes are written inline (or as {"asset": path}, each node in one graph only). A connection names the other node by its
// index in "nodes" and the other port by field name; writing it on one side is enough, the other side is added on load,
// in node order. Ports come from the [Input]/[Output] fields; a port "field N" of a dynamicPortList field is a dynamic port,
// made when a connection names it.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace XNode
{
    public abstract class NodeGraph : ScriptableObject
    {
        public List<Node> nodes = new List<Node>();

        public T AddNode<T>() where T : Node => (T)AddNode(typeof(T));
        public virtual Node AddNode(Type type)
        {
            Node.CreatingFor(this);
            var node = (Node)CreateInstance(type);
            node.graph = this;
            nodes.Add(node);
            return node;
        }

        void OnEnable()
        {
            foreach (var node in nodes) if (node != null) node.graph = this;
            foreach (var node in nodes)
                if (node != null)
                    foreach (var port in node.ports.ToArray()) port.Link();
        }
    }
}
