// Stand-in for XNode.Node (xNode, Siccity): a ScriptableObject whose [Input]/[Output] fields become ports when it is enabled.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace XNode
{
    public abstract class Node : ScriptableObject
    {
        [ThreadStatic] static NodeGraph graphHotfix;
        static readonly Dictionary<Type, List<(FieldInfo field, NodePort.IO io, bool dynamicList)>> portFields
            = new Dictionary<Type, List<(FieldInfo, NodePort.IO, bool)>>();

        public NodeGraph graph;
        // The node's ports with their connections, as serialized (see NodeGraph for the JSON form).
        [SerializeField] internal List<NodePort> ports = new List<NodePort>();

        protected void OnEnable()
        {
            if (graphHotfix != null) graph = graphHotfix;
            graphHotfix = null;
            UpdatePorts();
            Init();
        }

        protected virtual void Init() { }

        public NodePort GetPort(string fieldName) => ports.Find(p => p.fieldName == fieldName);
        public NodePort GetOutputPort(string fieldName)
        {
            var port = GetPort(fieldName);
            return port != null && port.IsOutput ? port : null;
        }

        public T GetInputValue<T>(string fieldName, T fallback = default)
        {
            var port = GetPort(fieldName);
            return port != null && port.IsConnected ? port.GetInputValue<T>() : fallback;
        }

        public virtual object GetValue(NodePort port)
        {
            Debug.LogWarning("No GetValue(NodePort port) override defined for " + GetType());
            return null;
        }

        internal static void CreatingFor(NodeGraph g) => graphHotfix = g;

        // One static port per [Input]/[Output] field; serialized ports named "field N" of a dynamicPortList field are kept
        // as dynamic ports; any other serialized port is dropped, as xNode does.
        void UpdatePorts()
        {
            var kept = new List<NodePort>();
            foreach (var (field, io, _) in PortFields(GetType()))
            {
                var port = ports.Find(p => p != null && p.fieldName == field.Name) ?? new NodePort(field.Name);
                port.Bind(this, io, field.FieldType, false);
                kept.Add(port);
            }
            // A serialized port that matches neither a port field nor "field N" of a
            // dynamicPortList field is dropped here. xNode instead keeps dynamic ports that are
            // not backed by a list, such as those made by AddDynamicInput and AddDynamicOutput,
            // which this stub does not have.
            foreach (var port in ports)
            {
                if (port == null || kept.Contains(port)) continue;
                if (BindDynamic(port)) kept.Add(port);
                else Debug.LogWarning($"{GetType().Name} '{name}' has no port '{port.fieldName}'");
            }
            ports = kept;
        }

        // The dynamic port "field N" that a loaded connection names on this node, made if the field is a dynamicPortList.
        internal NodePort DynamicPort(string fieldName)
        {
            var port = new NodePort(fieldName);
            if (!BindDynamic(port)) return null;
            ports.Add(port);
            return port;
        }

        bool BindDynamic(NodePort port)
        {
            var owner = PortFields(GetType()).Find(f => f.dynamicList && port.fieldName != null && port.fieldName.StartsWith(f.field.Name + " ")
                && int.TryParse(port.fieldName.Substring(f.field.Name.Length + 1), out _));
            if (owner.field == null) return false;
            var t = owner.field.FieldType;
            var element = t.IsArray ? t.GetElementType() : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : t;
            port.Bind(this, owner.io, element, true);
            return true;
        }

        static List<(FieldInfo field, NodePort.IO io, bool dynamicList)> PortFields(Type type)
        {
            if (portFields.TryGetValue(type, out var list)) return list;
            list = new List<(FieldInfo, NodePort.IO, bool)>();
            var chain = new List<Type>();
            for (var t = type; t != null && t != typeof(Node); t = t.BaseType) chain.Insert(0, t);
            foreach (var t in chain)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var input = f.GetCustomAttribute<InputAttribute>();
                    var output = f.GetCustomAttribute<OutputAttribute>();
                    if (input != null && output != null) Debug.LogError($"Field {f.Name} of type {type.FullName} cannot be both input and output.");
                    else if (input != null) list.Add((f, NodePort.IO.Input, input.dynamicPortList));
                    else if (output != null) list.Add((f, NodePort.IO.Output, output.dynamicPortList));
                }
            return portFields[type] = list;
        }

        /// <summary>
        /// Only dynamicPortList is kept here. xNode's InputAttribute and OutputAttribute also take
        /// backingValue, connectionType and typeConstraint.
        /// </summary>
        [AttributeUsage(AttributeTargets.Field)]
        public class InputAttribute : Attribute
        {
            public bool dynamicPortList;
        }

        [AttributeUsage(AttributeTargets.Field)]
        public class OutputAttribute : Attribute
        {
            public bool dynamicPortList;
        }
    }
}
