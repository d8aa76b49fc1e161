// Stand-in for UnityEngine.JsonUtility (Unity engine): Unity's serialization rules over Newtonsoft.Json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        static readonly JsonSerializer serializer = JsonSerializer.Create(new JsonSerializerSettings
        {
            ContractResolver = new UnityContractResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            MissingMemberHandling = MissingMemberHandling.Ignore,
            FloatParseHandling = FloatParseHandling.Double,
        });

        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            var sw = new StringWriter();
            using (var w = new JsonTextWriter(sw) { Formatting = prettyPrint ? Formatting.Indented : Formatting.None, Indentation = 4 })
                serializer.Serialize(w, obj, obj.GetType());
            return sw.ToString();
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
        public static object FromJson(string json, Type type)
        {
            // Null or empty JSON gives a default instance for a value type and null otherwise,
            // while Unity returns null for every type, so FromJson<T> of a struct throws there.
            if (string.IsNullOrEmpty(json)) return type.IsValueType ? Activator.CreateInstance(type) : null;
            // Only UnityEngine.Object types are refused here, while Unity also refuses abstract
            // types.
            if (typeof(Object).IsAssignableFrom(type))
                throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            using var r = new JsonTextReader(new StringReader(json));
            return serializer.Deserialize(r, type);
        }

    }

    // Unity's rules: public fields and [SerializeField] private ones (through base classes, stopping at the engine's
    // object classes), no properties, no dictionaries, no UnityEngine.Object references; nested [Serializable]
    // classes and structs, arrays and List<T>; enums as numbers; a null string, array or nested class is written as
    // an empty one; ISerializationCallbackReceiver is called around both directions.
    internal sealed class UnityContractResolver : DefaultContractResolver
    {
        protected override JsonContract CreateContract(Type type)
        {
            if (IsLeaf(type) || ListElement(type) != null) return base.CreateContract(type);
            var contract = CreateObjectContract(type);
            // Like Unity: the parameterless constructor if there is one (public or not), else an uninitialised object.
            if (!type.IsValueType && !type.IsAbstract)
            {
                var ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                contract.DefaultCreator = ctor != null ? () => ctor.Invoke(null) : () => RuntimeHelpers.GetUninitializedObject(type);
                contract.DefaultCreatorNonPublic = false;
            }
            if (typeof(ISerializationCallbackReceiver).IsAssignableFrom(type))
            {
                contract.OnSerializingCallbacks.Add((o, _) => ((ISerializationCallbackReceiver)o).OnBeforeSerialize());
                contract.OnDeserializedCallbacks.Add((o, _) => ((ISerializationCallbackReceiver)o).OnAfterDeserialize());
            }
            return contract;
        }

        protected override List<MemberInfo> GetSerializableMembers(Type objectType)
        {
            var chain = new List<Type>();
            for (var t = objectType; t != null && t != typeof(object) && t != typeof(ValueType) && !IsEngineObjectClass(t); t = t.BaseType)
                chain.Insert(0, t);
            var members = new List<MemberInfo>();
            foreach (var t in chain)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsNotSerialized && !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField), false))
                        && !f.Name.Contains('<') && IsSerializable(f.FieldType))
                        members.Add(f);
            return members;
        }

        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            // Nested values are written through Newtonsoft's contract for their runtime type, so a
            // field holding a derived class also writes the derived fields, which Unity leaves out
            // because it goes by the declared field type.
            var p = base.CreateProperty(member, memberSerialization);
            var field = (FieldInfo)member;
            p.PropertyName = field.Name;
            p.Readable = p.Writable = true;
            p.Ignored = false;
            p.ValueProvider = new FieldValueProvider(field);
            return p;
        }

        static bool IsEngineObjectClass(Type t) => typeof(Object).IsAssignableFrom(t) && t.Namespace == "UnityEngine";

        static bool IsLeaf(Type t) => t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal);

        static Type ListElement(Type t) =>
            t.IsArray && t.GetArrayRank() == 1 ? t.GetElementType()
            : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;

        static bool IsSerializable(Type t)
        {
            var element = ListElement(t);
            if (element != null) return ListElement(element) == null && IsSerializable(element);
            if (IsLeaf(t)) return true;
            if (typeof(Object).IsAssignableFrom(t) || t.IsAbstract || t.IsInterface || t.IsGenericTypeDefinition) return false;
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Dictionary<,>)) return false;
            return (t.Attributes & TypeAttributes.Serializable) != 0 || (t.IsValueType && t.Namespace == "UnityEngine");
        }

        // Reads and writes the field; a null string, array, list or [Serializable] class is written as an empty one.
        sealed class FieldValueProvider : IValueProvider
        {
            readonly FieldInfo field;
            public FieldValueProvider(FieldInfo field) { this.field = field; }
            public void SetValue(object target, object value) => field.SetValue(target, value);
            public object GetValue(object target)
            {
                var v = field.GetValue(target);
                if (v != null) return v;
                var t = field.FieldType;
                if (t == typeof(string)) return "";
                if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
                if (t.GetConstructor(Type.EmptyTypes) != null) return Activator.CreateInstance(t);
                return null;
            }
        }
    }
}
