// Stand-in for NodeCanvas.Framework's Blackboard, IBlackboard, Variable and BBParameter (NodeCanvas package): named variables that tasks share.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace NodeCanvas.Framework
{
    public interface IBlackboard
    {
        Dictionary<string, Variable> variables { get; }
    }

    public static class IBlackboardExtensions
    {
        public static Variable GetVariable(this IBlackboard bb, string varName)
            => varName != null && bb.variables.TryGetValue(varName, out var v) ? v : null;
        public static Variable<T> GetVariable<T>(this IBlackboard bb, string varName) => GetVariable(bb, varName) as Variable<T>;

        public static Variable AddVariable(this IBlackboard bb, string varName, Type type)
        {
            var v = (Variable)Activator.CreateInstance(typeof(Variable<>).MakeGenericType(type));
            v.name = varName;
            bb.variables[varName] = v;
            return v;
        }
        public static Variable AddVariable(this IBlackboard bb, string varName, object value)
        {
            var v = AddVariable(bb, varName, value?.GetType() ?? typeof(object));
            v.value = value;
            return v;
        }

        // Sets the variable of that name; if there is none (or it holds another type), one of the value's type is added.
        public static Variable SetVariableValue(this IBlackboard bb, string varName, object value)
        {
            var v = GetVariable(bb, varName);
            if (v == null || (value != null && !v.varType.IsInstanceOfType(value))) return AddVariable(bb, varName, value);
            v.value = value;
            return v;
        }
    }

    // Variables are made at run time (SetVariableValue, AddVariable or a named BBParameter's first write); none are loaded from data.
    public class Blackboard : MonoBehaviour, IBlackboard
    {
        readonly Dictionary<string, Variable> _variables = new Dictionary<string, Variable>();
        public Dictionary<string, Variable> variables => _variables;
    }

    public abstract class Variable
    {
        public string name;
        public abstract object value { get; set; }
        public abstract Type varType { get; }

        internal static T ConvertTo<T>(object value)
        {
            if (value is T t) return t;
            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(typeof(T)) && !typeof(T).IsEnum)
                return (T)Convert.ChangeType(value, typeof(T));
            if (value != null && typeof(T).IsEnum) return (T)Enum.ToObject(typeof(T), value);
            return default;
        }
    }

    public class Variable<T> : Variable
    {
        T _value;
        public override object value { get => _value; set => _value = ConvertTo<T>(value); }
        public override Type varType => typeof(T);
    }

    // A task's parameter: its own value, or (when it has a name) the blackboard variable of that name. A named parameter
    // whose variable does not exist yet reads its own value; writing creates the variable.
    [Serializable]
    public abstract class BBParameter
    {
        [SerializeField] string _name;
        [NonSerialized] IBlackboard _bb;

        public string name { get => _name; set => _name = value; }
        public IBlackboard bb { get => _bb; set => _bb = value; }
        protected bool bound => _bb != null && !string.IsNullOrEmpty(_name);

        protected abstract object objectValue { get; set; }
        public void SetValue(object value) => objectValue = value;
    }

    [Serializable]
    public class BBParameter<T> : BBParameter
    {
        [SerializeField] T _value;

        public T value
        {
            get => bound && bb.GetVariable(name) is Variable v ? Variable.ConvertTo<T>(v.value) : _value;
            set { if (bound) bb.SetVariableValue(name, value); else _value = value; }
        }
        protected override object objectValue { get => value; set => this.value = Variable.ConvertTo<T>(value); }
    }
}
