// Stand-in for Unity's Instantiate (Unity engine): deep clone of a GameObject hierarchy by serialized fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Assembly stubs = typeof(Object).Assembly;
        static readonly Dictionary<Type, List<FieldInfo>> fieldCache = new Dictionary<Type, List<FieldInfo>>();
        static readonly Dictionary<Type, bool> serializableCache = new Dictionary<Type, bool>();

        public static Object Instantiate(Object original, Transform parent, bool worldStays, Vector3? position, Quaternion? rotation)
        {
            if (ReferenceEquals(original, null) || original.destroyed)
                throw new ArgumentException("The Object you want to instantiate is null.");
            var srcGo = original as GameObject ?? (original as Component)?.gameObject;
            if (srcGo == null) return CloneAsset(original);

            var root = CloneHierarchy(srcGo, out var map);
            var t = root.transform;
            var src = srcGo.transform;
            if (parent != null) { t.parentField = parent; parent.children.Add(t); }
            else Host.AddRoot(root);
            if (position.HasValue) t.SetPositionAndRotation(position.Value, rotation.Value);
            else if (parent == null || worldStays) t.SetPositionAndRotation(src.position, src.rotation);
            Host.Refresh(root);
            return (Object)map[original];
        }

        // The clone of a hierarchy: created whole, fields copied, not yet in the scene's roots nor woken.
        public static GameObject CloneHierarchy(GameObject src, out Dictionary<object, object> map)
        {
            map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var root = CloneTree(src, map);
            root.name = src.name + "(Clone)";
            foreach (var pair in new List<KeyValuePair<object, object>>(map))
                if (pair.Key is Component c) CopyComponent(c, (Component)pair.Value, map);
            return root;
        }

        static GameObject CloneTree(GameObject src, Dictionary<object, object> map)
        {
            var g = new GameObject(src.name, true, src.transform is RectTransform)
            {
                activeSelfField = src.activeSelfField, tag = src.tag, layer = src.layer, isStatic = src.isStatic
            };
            map[src] = g;
            foreach (var c in src.components)
            {
                if (c.destroyed) continue;
                if (c is Transform) { map[c] = g.transform; continue; }
                var clone = (Component)Create(c.GetType());
                clone.go = g;
                g.components.Add(clone);
                map[c] = clone;
            }
            foreach (var child in src.transform.children)
            {
                var cg = CloneTree(child.go, map);
                cg.transform.parentField = g.transform;
                g.transform.children.Add(cg.transform);
            }
            return g;
        }

        static void CopyComponent(Component src, Component dst, Dictionary<object, object> map)
        {
            if (src is Transform st) ((Transform)dst).CopyFrom(st);
            if (src is Behaviour sb) ((Behaviour)dst).enabledField = sb.enabledField;
            CopyFields(src, dst, map, 0);
        }

        // ScriptableObjects are cloned by their serialized fields; other assets (materials, meshes ...) copy all their state.
        static Object CloneAsset(Object original)
        {
            Object clone;
            if (original is ScriptableObject)
            {
                clone = (Object)Create(original.GetType());
                var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance) { [original] = clone };
                CopyFields(original, clone, map, 0);
            }
            else
            {
                clone = (Object)CopyCollections(original.ShallowCopy());
                clone.NewInstanceId();
                clone.destroyed = clone.destroyQueued = false;
            }
            clone.name = original.name + "(Clone)";
            if (clone is ScriptableObject so) Messages.WakeAsset(so);
            return clone;
        }

        static object CopyCollections(object o)
        {
            for (var t = o.GetType(); t != typeof(Object) && t != null; t = t.BaseType)
                foreach (var f in t.GetFields(Flags))
                {
                    var v = f.GetValue(o);
                    if (v is Array a) f.SetValue(o, a.Clone());
                    else if (v != null && f.FieldType.IsGenericType && v is ICollection && !(v is Array))
                        try { f.SetValue(o, Activator.CreateInstance(v.GetType(), v)); } catch (MissingMethodException) { }
                }
            return o;
        }

        internal static object Create(Type t)
        {
            try { return Activator.CreateInstance(t, true); }
            catch (MissingMethodException) { return RuntimeHelpers.GetUninitializedObject(t); }
        }

        // ---- Unity's serialization rules
        // Fields Unity would serialize: public or [SerializeField], not static/readonly/[NonSerialized], of a serializable
        // type. For the engine's own classes (this stand-in's, with no such attributes) every such field counts.
        public static List<FieldInfo> SerializedFields(Type type)
        {
            if (fieldCache.TryGetValue(type, out var list)) return list;
            list = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                if (t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)
                    || t == typeof(Transform) || t == typeof(ScriptableObject)) continue;
                foreach (var f in t.GetFields(Flags))
                {
                    if (f.IsInitOnly || f.IsNotSerialized) continue;
                    bool engine = t.Assembly == stubs;
                    if (!engine && !f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) continue;
                    if (IsSerializable(f.FieldType)) list.Add(f);
                }
            }
            return fieldCache[type] = list;
        }

        public static bool IsSerializable(Type t)
        {
            if (serializableCache.TryGetValue(t, out var ok)) return ok;
            serializableCache[t] = false;   // guards recursion
            if (t.IsArray) ok = t.GetArrayRank() == 1 && IsElement(t.GetElementType());
            else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) ok = IsElement(t.GetGenericArguments()[0]);
            else ok = IsElement(t);
            return serializableCache[t] = ok;
        }
        static bool IsElement(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray || typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsPointer || t.IsGenericTypeDefinition) return false;
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return false;
            if (t.Namespace != null && t.Namespace.StartsWith("System")) return false;
            if (t.Assembly == stubs) return !t.IsAbstract;
            return (t.Attributes & TypeAttributes.Serializable) != 0 && !t.IsAbstract;
        }

        // ---- copying values
        public static void CopyFields(object src, object dst, Dictionary<object, object> map, int depth)
        {
            (src as ISerializationCallbackReceiver)?.OnBeforeSerialize();
            foreach (var f in SerializedFields(src.GetType()))
                f.SetValue(dst, CloneValue(f.GetValue(src), map, depth));
            (dst as ISerializationCallbackReceiver)?.OnAfterDeserialize();
        }

        static object CloneValue(object v, Dictionary<object, object> map, int depth)
        {
            switch (v)
            {
                // A null string, array, list or plain serializable class stays null in the clone,
                // where Unity's serialization would give an empty or newly built value.
                case null: return null;
                case Object o: return map != null && map.TryGetValue(o, out var c) ? c : o;
                case string _: return v;
            }
            var t = v.GetType();
            if (t.IsPrimitive || t.IsEnum) return v;
            if (depth > 10) return null;   // Unity's serialization depth limit
            if (v is Array a)
            {
                var copy = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) copy.SetValue(CloneValue(a.GetValue(i), map, depth + 1), i);
                return copy;
            }
            if (v is IList list && t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var copy = (IList)Activator.CreateInstance(t);
                foreach (var e in list) copy.Add(CloneValue(e, map, depth + 1));
                return copy;
            }
            if (t.IsValueType && t.Assembly == stubs) return v;
            var clone = Create(t);
            CopyFields(v, clone, map, depth + 1);
            return clone;
        }
    }
}
