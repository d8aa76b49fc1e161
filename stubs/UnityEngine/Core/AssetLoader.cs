// Stand-in for Unity's asset deserialization (Unity engine): builds ScriptableObjects and prefabs from Resources/ JSON.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    internal static class AssetLoader
    {
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        /// <summary>
        /// Unity also returns the same object when a loaded path is loaded again; here an entry
        /// stays until Clear.
        /// </summary>
        static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();

        // What a value is read in: the asset's path (for messages) and the prefab root that {"ref"} paths start from.
        public sealed class Context
        {
            public string Path;
            public GameObject Root;
            public Context(string path, GameObject root = null) { Path = path; Root = root; }
        }

        public static void Clear() => cache.Clear();

        static string Normalize(string path) => path.Replace('\\', '/').Trim('/');

        // The JSON file for a Resources path ("Manifests/X" -> <root>/Manifests/X.json); case-insensitive like Unity.
        public static string FileFor(string path)
        {
            var file = System.IO.Path.Combine(Host.ResourcesRoot, Normalize(path) + ".json");
            if (File.Exists(file)) return file;
            var dir = Host.ResourcesRoot;
            var parts = Normalize(path).Split('/');
            for (int i = 0; i < parts.Length; i++)
            {
                if (!Directory.Exists(dir)) return null;
                var want = i == parts.Length - 1 ? parts[i] + ".json" : parts[i];
                var entries = i == parts.Length - 1 ? Directory.GetFiles(dir) : Directory.GetDirectories(dir);
                var hit = entries.FirstOrDefault(e => string.Equals(System.IO.Path.GetFileName(e), want, StringComparison.OrdinalIgnoreCase));
                if (hit == null) return null;
                dir = hit;
            }
            return dir;
        }

        public static Object Load(string path)
        {
            path = Normalize(path);
            if (cache.TryGetValue(path, out var cached) && cached != null) return cached;
            var file = FileFor(path);
            if (file == null) return null;
            var json = JObject.Parse(File.ReadAllText(file));
            var name = System.IO.Path.GetFileNameWithoutExtension(file);
            // Unity records an asset's kind; here it is judged from the keys, so components,
            // children or a missing type make a prefab.
            if (json["components"] != null || json["children"] != null || json["type"] == null)
                return LoadPrefab(path, name, json);
            return LoadObject(path, name, json);
        }

        static Object LoadObject(string path, string name, JObject json)
        {
            var type = FindType((string)json["type"]) ?? throw new InvalidDataException($"Resources/{path}.json: unknown type '{json["type"]}'");
            var obj = (Object)Cloner.Create(type);
            obj.name = name;
            cache[path] = obj;
            var ctx = new Context(path);
            SetMembers(obj, json["fields"] as JObject, ctx);
            FillDefaults(obj, 0);
            if (obj is ScriptableObject so) Messages.WakeAsset(so);
            return obj;
        }

        static GameObject LoadPrefab(string path, string name, JObject json)
        {
            var ctx = new Context(path);
            var fields = new List<(object target, JObject fields)>();
            var root = BuildObject(json, ctx, fields);
            root.name = (string)json["name"] ?? name;
            ctx.Root = root;
            cache[path] = root;
            foreach (var (target, f) in fields)
            {
                SetMembers(target, f, ctx);
                if (target is Component) FillDefaults(target, 0);
            }
            return root;
        }

        // The GameObjects and components of a prefab; their fields are set once the whole tree exists.
        static GameObject BuildObject(JObject json, Context ctx, List<(object, JObject)> fields)
        {
            var comps = (json["components"] as JArray)?.OfType<JObject>().ToList() ?? new List<JObject>();
            bool rect = comps.Any(c => FindType((string)c["type"], typeof(Component)) is Type t && typeof(RectTransform).IsAssignableFrom(t));
            var go = new GameObject((string)json["name"] ?? "GameObject", false, rect);
            if (json["active"] != null) go.activeSelfField = (bool)json["active"];
            if (json["tag"] != null) go.tag = (string)json["tag"];
            if (json["layer"] != null) go.layer = (int)json["layer"];
            foreach (var c in comps)
            {
                var type = FindType((string)c["type"], typeof(Component)) ?? FindType((string)c["type"]);
                // Unity keeps a missing-script slot for a component it cannot resolve; here the
                // entry is logged and dropped, and its fields are never set.
                if (type == null) { Debug.LogError($"Resources/{ctx.Path}.json: unknown component type '{c["type"]}'"); continue; }
                if (!typeof(Component).IsAssignableFrom(type)) { Debug.LogError($"Resources/{ctx.Path}.json: '{c["type"]}' is {type.FullName}, not a component"); continue; }
                Component comp;
                if (typeof(Transform).IsAssignableFrom(type)) comp = go.transform;
                else
                {
                    comp = (Component)Cloner.Create(type);
                    comp.go = go;
                    go.components.Add(comp);
                }
                if (c["enabled"] != null && comp is Behaviour b) b.enabledField = (bool)c["enabled"];
                if (c["fields"] is JObject f) fields.Add((comp, f));
            }
            foreach (var child in (json["children"] as JArray)?.OfType<JObject>() ?? Enumerable.Empty<JObject>())
            {
                var cg = BuildObject(child, ctx, fields);
                cg.transform.parentField = go.transform;
                go.transform.children.Add(cg.transform);
            }
            return go;
        }

        // ---- types
        static List<Type> allTypes;
        static int assemblyCount;

        // A type by full name ("A.B", nested "A+B" or "A.B") or simple name, across the loaded assemblies; the game's first.
        // A type by full or short name; within narrows a short name that several namespaces share (a component
        // list's "BoxCollider" is UnityEngine's, not Unity.Physics').
        public static Type FindType(string name, Type within = null)
        {
            if (string.IsNullOrEmpty(name)) return null;
            var key = within == null ? name : name + "|" + within.FullName;
            if (types.TryGetValue(key, out var t)) return t;
            if (allTypes == null) try { Assembly.Load("NORDEVEX"); } catch (Exception) { }
            var assemblies = AppDomain.CurrentDomain.GetAssemblies();
            if (allTypes == null || assemblies.Length != assemblyCount)
            {
                assemblyCount = assemblies.Length;
                allTypes = assemblies.Where(a => !a.IsDynamic)
                    .OrderBy(a => a.GetName().Name == "NORDEVEX" ? 0 : a == typeof(Object).Assembly ? 1 : 2)
                    .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(x => x != null); } })
                    .Where(x => !x.IsDefined(typeof(System.Runtime.CompilerServices.CompilerGeneratedAttribute), false)).ToList();
            }
            var fits = allTypes.Where(x => within == null || within.IsAssignableFrom(x)).ToList();
            t = fits.FirstOrDefault(x => x.FullName == name) ?? fits.FirstOrDefault(x => x.FullName?.Replace('+', '.') == name)
                ?? fits.FirstOrDefault(x => x.Name == name);
            if (t != null) types[key] = t;
            return t;
        }

        // ---- members
        public static void SetMembers(object target, JObject fields, Context ctx)
        {
            if (fields == null) return;
            foreach (var p in fields.Properties())
            {
                // Unity writes only serialized fields and silently skips unknown keys; FindMember
                // also reaches private fields without [SerializeField] and settable properties,
                // and an unknown name logs a warning.
                var member = FindMember(target.GetType(), p.Name);
                try
                {
                    switch (member)
                    {
                        case FieldInfo f: f.SetValue(target, Convert(p.Value, f.FieldType, ctx)); break;
                        case PropertyInfo pi: pi.SetValue(target, Convert(p.Value, pi.PropertyType, ctx)); break;
                        default: Debug.LogWarning($"Resources/{ctx.Path}.json: {target.GetType().Name} has no field '{p.Name}'"); break;
                    }
                }
                catch (Exception e) when (!(e is OutOfMemoryException))
                {
                    Debug.LogError($"Resources/{ctx.Path}.json: {target.GetType().Name}.{p.Name}: {(e as TargetInvocationException)?.InnerException?.Message ?? e.Message}");
                }
            }
        }

        // A field by its C# name (public or private, base classes too), else a settable property of that name.
        public static MemberInfo FindMember(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var f = t.GetField(name, Flags) ?? t.GetField($"<{name}>k__BackingField", Flags);
                if (f != null && !f.IsLiteral) return f;
            }
            for (var t = type; t != null; t = t.BaseType)
            {
                var p = t.GetProperty(name, Flags);
                if (p != null && p.CanWrite && p.GetIndexParameters().Length == 0) return p;
            }
            return null;
        }

        // ---- values
        public static object Convert(JToken token, Type type, Context ctx)
        {
            if (token == null || token.Type == JTokenType.Null || token.Type == JTokenType.Undefined)
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            var nullable = Nullable.GetUnderlyingType(type);
            if (nullable != null) return Convert(token, nullable, ctx);

            if (token is JObject o)
            {
                if (o["asset"] != null) return AssetAs(Resources.Load((string)o["asset"]), type);
                if (o["ref"] != null) return Ref(o, type, ctx);
            }
            if (type == typeof(string)) return token.Type == JTokenType.String ? (string)token : token.ToString();
            if (type.IsEnum)
            {
                if (token.Type == JTokenType.Integer) return Enum.ToObject(type, (long)token);
                // Unity stores an enum as its number; names, matched without regard to case and
                // joined by '|' for combined flags, belong to this JSON format only.
                return Enum.Parse(type, ((string)token).Replace('|', ','), true);
            }
            if (type.IsPrimitive || type == typeof(decimal)) return token.ToObject(type);
            if (type == typeof(object)) return token.ToObject<object>();
            if (typeof(Object).IsAssignableFrom(type))
            {
                // Unity has no inline form for an Object-typed field; this format accepts one as
                // {"type", "fields"}.
                if (token is JObject inline && inline["type"] != null) return InlineObject(inline, type, ctx);
                throw new InvalidDataException($"a {type.Name} is given as {{\"asset\": path}} or {{\"ref\": path}}");
            }
            if (type.IsArray)
            {
                var items = token as JArray ?? new JArray(token);
                var a = Array.CreateInstance(type.GetElementType(), items.Count);
                for (int i = 0; i < items.Count; i++) a.SetValue(Convert(items[i], type.GetElementType(), ctx), i);
                return a;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var items = token as JArray ?? new JArray(token);
                var list = (IList)Activator.CreateInstance(type);
                foreach (var item in items) list.Add(Convert(item, type.GetGenericArguments()[0], ctx));
                return list;
            }
            if (token is JArray arr && type.IsValueType) return FromNumbers(arr, type);
            if (token is JValue v && type.IsValueType)
            {
                var implicitOp = type.GetMethods(BindingFlags.Public | BindingFlags.Static).FirstOrDefault(m => m.Name == "op_Implicit"
                    && m.ReturnType == type && m.GetParameters()[0].ParameterType.IsPrimitive);
                if (implicitOp != null) return implicitOp.Invoke(null, new[] { v.ToObject(implicitOp.GetParameters()[0].ParameterType) });
            }
            if (token is JObject obj)
            {
                JObject members = obj;
                var concrete = type;
                // A "type" key here picks a subclass, which Unity's plain serialization allows
                // only with [SerializeReference].
                if (obj["type"] != null && obj["fields"] is JObject typed) { concrete = FindType((string)obj["type"]) ?? type; members = typed; }
                var instance = Cloner.Create(concrete);
                SetMembers(instance, members, ctx);
                return instance;
            }
            return token.ToObject(type);
        }

        // A struct from a JSON array of numbers, through its constructor of that many numeric parameters (Vector3, Color ...).
        static object FromNumbers(JArray arr, Type type)
        {
            var ctor = type.GetConstructors().FirstOrDefault(c => c.GetParameters().Length == arr.Count
                && c.GetParameters().All(p => p.ParameterType.IsPrimitive));
            if (ctor == null) throw new InvalidDataException($"{type.Name} has no constructor of {arr.Count} numbers");
            var args = ctor.GetParameters().Select((p, i) => arr[i].ToObject(p.ParameterType)).ToArray();
            return ctor.Invoke(args);
        }

        static object AssetAs(Object asset, Type type)
        {
            if (asset == null || type.IsInstanceOfType(asset)) return asset;
            if (asset is GameObject go && (typeof(Component).IsAssignableFrom(type) || type.IsInterface)) return go.GetComponent(type);
            throw new InvalidDataException($"asset {asset.name} is a {asset.GetType().Name}, not a {type.Name}");
        }

        static object Ref(JObject o, Type type, Context ctx)
        {
            // Unity's prefabs point at their own objects by file identifier; here a path from the
            // prefab root is resolved with Transform.Find.
            if (ctx.Root == null) throw new InvalidDataException("{\"ref\"} is only valid inside a prefab");
            var path = (string)o["ref"];
            var t = path == "" || path == "." ? ctx.Root.transform : ctx.Root.transform.Find(path);
            if (t == null) throw new InvalidDataException($"no child '{path}' in the prefab");
            Object target = t.gameObject;
            if (o["component"] != null)
            {
                var ct = FindType((string)o["component"], typeof(Component)) ?? throw new InvalidDataException($"unknown component type '{o["component"]}'");
                target = t.gameObject.GetComponent(ct);
                if (target == null) throw new InvalidDataException($"'{path}' has no {ct.Name}");
            }
            return AssetAs(target, type);
        }

        // An Object written in place, {"type", "fields"}: made fresh, not shared through the cache.
        static Object InlineObject(JObject o, Type type, Context ctx)
        {
            var t = FindType((string)o["type"]) ?? throw new InvalidDataException($"unknown type '{o["type"]}'");
            if (!type.IsAssignableFrom(t)) throw new InvalidDataException($"{t.Name} is not a {type.Name}");
            var obj = (Object)Cloner.Create(t);
            obj.name = t.Name;
            SetMembers(obj, o["fields"] as JObject, ctx);
            FillDefaults(obj, 0);
            if (obj is ScriptableObject so) Messages.WakeAsset(so);
            return obj;
        }

        // Unity never leaves a serialized string, array, list or [Serializable] class null after loading;
        // then it tells the object it was deserialized.
        public static void FillDefaults(object target, int depth)
        {
            if (depth > 7) return;
            foreach (var f in Cloner.SerializedFields(target.GetType()))
            {
                var t = f.FieldType;
                var v = f.GetValue(target);
                if (v == null)
                {
                    if (t == typeof(string)) v = "";
                    else if (t.IsArray) v = Array.CreateInstance(t.GetElementType(), 0);
                    else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) v = Activator.CreateInstance(t);
                    else if (IsPlainClass(t)) v = Cloner.Create(t);
                    f.SetValue(target, v);
                }
                if (v is IList list)
                {
                    for (int i = 0; i < list.Count; i++)
                    {
                        var e = list[i];
                        if (e == null || !(IsPlainClass(e.GetType()) || IsPlainStruct(e.GetType()))) continue;
                        FillDefaults(e, depth + 1);
                        if (e.GetType().IsValueType) list[i] = e;   // a struct element is filled as a copy
                    }
                }
                else if (v != null && IsPlainClass(t)) FillDefaults(v, depth + 1);
                else if (v != null && IsPlainStruct(t)) { FillDefaults(v, depth + 1); f.SetValue(target, v); }
            }
            (target as ISerializationCallbackReceiver)?.OnAfterDeserialize();
        }

        // A [Serializable] struct of the game's or a package's data (its lists and classes get filled too).
        static bool IsPlainStruct(Type t) => t.IsValueType && !t.IsPrimitive && !t.IsEnum && t.IsSerializable;

        static bool IsPlainClass(Type t) => t.IsClass && !t.IsAbstract && t != typeof(string) && !t.IsArray
            && !typeof(Object).IsAssignableFrom(t) && !typeof(IList).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t);
    }
}
