// Stand-in for XNode.NodePort (xNode, Siccity): a node's input or output with its connections; values flow by the output node's GetValue.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace XNode
{
    [Serializable]
    public class NodePort
    {
        public enum IO { Input, Output }

        [SerializeField] List<PortConnection> connections = new List<PortConnection>();
        [NonSerialized] Node _node;
        [NonSerialized] IO _direction;
        [NonSerialized] Type _valueType;
        [NonSerialized] bool _dynamic;

        NodePort() { }
        internal NodePort(string fieldName) { this.fieldName = fieldName; }

        public string fieldName { get; private set; }
        public Node node => _node;
        public IO direction => _direction;
        public bool IsOutput => _direction == IO.Output;
        public Type ValueType => _valueType;
        public bool IsDynamic => _dynamic;
        public bool IsConnected => connections.Count != 0;

        // The first connected port that still exists.
        public NodePort Connection
        {
            get
            {
                // xNode returns the port of the first entry even when that port is gone, so it can
                // give null where this loop moves on to a later connection.
                foreach (var c in connections)
                {
                    var port = PortOf(c);
                    if (port != null) return port;
                }
                return null;
            }
        }

        public List<NodePort> GetConnections()
        {
            var result = new List<NodePort>();
            foreach (var c in connections)
            {
                var port = PortOf(c);
                if (port != null) result.Add(port);
            }
            return result;
        }

        public object GetOutputValue() => _direction == IO.Input ? null : _node.GetValue(this);
        public object GetInputValue() => Connection?.GetOutputValue();
        public T GetInputValue<T>() => GetInputValue() is T value ? value : default;

        internal void Bind(Node owner, IO io, Type valueType, bool dynamic)
        {
            _node = owner;
            _direction = io;
            _valueType = valueType;
            _dynamic = dynamic;
        }

        // After the graph is loaded: drop connections to missing ports and add each connection's other end where only one side was written.
        internal void Link()
        {
            foreach (var c in connections.ToArray())
            {
                var port = PortOf(c) ?? (c.target != null ? c.target.DynamicPort(c.fieldName) : null);
                if (port == null || port._direction == _direction)
                {
                    Debug.LogWarning($"{_node.GetType().Name}.{fieldName}: no {(_direction == IO.Input ? "output" : "input")} port '{c.fieldName}' on node {c.node} of graph {_node.graph?.name}");
                    connections.Remove(c);
                }
                else if (!port.ConnectedTo(this)) port.connections.Add(new PortConnection(this));
            }
        }

        bool ConnectedTo(NodePort port) => connections.Exists(c => PortOf(c) == port);

        NodePort PortOf(PortConnection c)
        {
            if (c.target == null && _node != null && _node.graph != null && c.node >= 0 && c.node < _node.graph.nodes.Count)
                c.target = _node.graph.nodes[c.node];
            return c.target != null && !string.IsNullOrEmpty(c.fieldName) ? c.target.GetPort(c.fieldName) : null;
        }

        // The other end of a connection: its node by index in the graph's nodes list, and its port's field name.
        [Serializable]
        class PortConnection
        {
            /// <summary>
            /// xNode serializes a node reference here instead of an index; -1 marks a node that was
            /// in no graph, and such a connection finds its port only through target.
            /// </summary>
            public int node = -1;
            public string fieldName;
            [NonSerialized] public Node target;

            PortConnection() { }
            public PortConnection(NodePort port)
            {
                target = port._node;
                fieldName = port.fieldName;
                node = target != null && target.graph != null ? target.graph.nodes.IndexOf(target) : -1;
            }
        }
    }
}
