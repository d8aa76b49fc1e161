// Stand-in for Unity.Entities.EntityManager (Unity Entities 0.51): entities, component data, buffers, shared and managed components.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Unity.Collections;

namespace Unity.Entities
{
    /// <summary>The entity table and the component stores of one World.</summary>
    internal sealed class EntityStore
    {
        internal readonly World World;
        int[] versions = new int[64];
        bool[] alive = new bool[64];
        readonly Stack<int> free = new Stack<int>();
        int next = 1; // index 0 stays unused so that Entity.Null never exists
        internal readonly Dictionary<Type, Store> stores = new Dictionary<Type, Store>();
        internal readonly Dictionary<int, string> names = new Dictionary<int, string>();

        internal EntityStore(World world) { World = world; }

        internal Store GetStore(Type t)
        {
            if (!stores.TryGetValue(t, out var s)) stores[t] = s = Store.Create(t);
            return s;
        }
        internal Store TryStore(Type t) => stores.TryGetValue(t, out var s) ? s : null;
        internal DataStore<T> Data<T>() where T : struct => (DataStore<T>)GetStore(typeof(T));

        internal Entity Create()
        {
            int i = free.Count > 0 ? free.Pop() : next++;
            if (i >= versions.Length) { Array.Resize(ref versions, versions.Length * 2); Array.Resize(ref alive, alive.Length * 2); }
            alive[i] = true;
            if (versions[i] == 0) versions[i] = 1;
            return new Entity { Index = i, Version = versions[i] };
        }
        internal bool Exists(Entity e) => e.Index > 0 && e.Index < next && alive[e.Index] && versions[e.Index] == e.Version;
        internal void Check(Entity e)
        {
            if (!Exists(e)) throw new ArgumentException($"{e} does not exist.");
        }
        internal void Destroy(Entity e)
        {
            if (!Exists(e)) return;
            foreach (var s in stores.Values) s.Remove(e.Index);
            names.Remove(e.Index);
            alive[e.Index] = false;
            versions[e.Index]++;
            free.Push(e.Index);
        }
        internal Entity EntityAt(int index) => new Entity { Index = index, Version = versions[index] };
        internal IEnumerable<int> AliveIndices() { for (int i = 1; i < next; i++) if (alive[i]) yield return i; }

        internal bool Has(Entity e, Type t) => Exists(e) && stores.TryGetValue(t, out var s) && s.Has(e.Index);

        /// <summary>The indices of the entities that match, in ascending order.</summary>
        internal int[] Match(QueryDesc q)
        {
            IEnumerable<int> candidates;
            Store smallest = null;
            foreach (var t in q.All)
            {
                var s = TryStore(t);
                if (s == null || s.Count == 0) return Array.Empty<int>();
                if (smallest == null || s.Count < smallest.Count) smallest = s;
            }
            if (smallest != null)
            {
                var list = new int[smallest.Count];
                for (int d = 0; d < list.Length; d++) list[d] = smallest.EntityIndexAt(d);
                candidates = list;
            }
            else candidates = AliveIndices();
            var result = new List<int>();
            var prefab = q.IncludePrefab ? null : TryStore(typeof(Prefab));
            var disabled = q.IncludeDisabled ? null : TryStore(typeof(Disabled));
            foreach (int i in candidates)
            {
                if (prefab != null && prefab.Has(i) || disabled != null && disabled.Has(i)) continue;
                bool ok = true;
                foreach (var t in q.All) if (!stores[t].Has(i)) { ok = false; break; }
                if (!ok) continue;
                foreach (var t in q.None) if (TryStore(t)?.Has(i) == true) { ok = false; break; }
                if (!ok) continue;
                if (q.Any.Length > 0 && !q.Any.Any(t => TryStore(t)?.Has(i) == true)) continue;
                result.Add(i);
            }
            // Results are sorted by entity index, whereas Unity returns entities in
            // archetype-chunk order, so the two orders can differ.
            result.Sort();
            return result.ToArray();
        }

        // Entity fields inside component types, for remapping references in instantiated groups.
        static readonly Dictionary<Type, FieldInfo[][]> entityFields = new Dictionary<Type, FieldInfo[][]>();
        internal static FieldInfo[][] EntityFields(Type t)
        {
            lock (entityFields)
            {
                if (entityFields.TryGetValue(t, out var r)) return r;
                var paths = new List<FieldInfo[]>();
                Collect(t, new List<FieldInfo>(), paths, 0);
                return entityFields[t] = paths.ToArray();
            }
        }
        static void Collect(Type t, List<FieldInfo> path, List<FieldInfo[]> paths, int depth)
        {
            // Struct nesting deeper than six levels is not searched, so Entity fields that sit
            // only there are not remapped, unlike Unity, which remaps every Entity field of a
            // component wherever it is nested.
            if (depth > 6 || !t.IsValueType || t.IsPrimitive || t.IsEnum) return;
            foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (f.FieldType == typeof(Entity)) { path.Add(f); paths.Add(path.ToArray()); path.RemoveAt(path.Count - 1); }
                else if (f.FieldType.IsValueType && !f.FieldType.IsPrimitive && !f.FieldType.IsEnum && !f.FieldType.IsPointer && f.FieldType != t)
                {
                    path.Add(f); Collect(f.FieldType, path, paths, depth + 1); path.RemoveAt(path.Count - 1);
                }
            }
        }
        internal static object Remap(object boxed, FieldInfo[][] paths, Dictionary<Entity, Entity> map)
        {
            foreach (var p in paths)
            {
                var last = p[p.Length - 1];
                if (p.Length == 1)
                {
                    var v = (Entity)last.GetValue(boxed);
                    if (map.TryGetValue(v, out var n)) last.SetValue(boxed, n);
                }
                else
                {
                    var tr = TypedReference.MakeTypedReference(boxed, p.Take(p.Length - 1).ToArray());
                    var v = (Entity)last.GetValueDirect(tr);
                    if (map.TryGetValue(v, out var n)) last.SetValueDirect(tr, n);
                }
            }
            return boxed;
        }

        /// <summary>Copies an entity, or its whole LinkedEntityGroup, remapping references inside the group.</summary>
        internal Entity Instantiate(Entity src)
        {
            Check(src);
            var group = new List<Entity>();
            var leg = TryStore(typeof(LinkedEntityGroup)) as BufferStore<LinkedEntityGroup>;
            if (leg != null && leg.Has(src.Index))
            {
                var data = leg.Get(src.Index);
                for (int i = 0; i < data.length; i++) if (Exists(data.items[i].Value) && !group.Contains(data.items[i].Value)) group.Add(data.items[i].Value);
            }
            if (!group.Contains(src)) group.Insert(0, src);
            var map = new Dictionary<Entity, Entity>();
            foreach (var e in group) map[e] = Create();
            foreach (var e in group)
            {
                int to = map[e].Index;
                foreach (var s in stores.Values.ToArray())
                {
                    if (!s.Has(e.Index) || s.Type == typeof(Prefab)) continue;
                    s.Copy(e.Index, to);
                    if (s.Kind == StoreKind.Data)
                    {
                        var paths = EntityFields(s.Type);
                        if (paths.Length > 0) s.SetBoxed(to, Remap(s.GetBoxed(to), paths, map));
                    }
                    else if (s.Kind == StoreKind.Buffer)
                    {
                        var paths = EntityFields(s.Type);
                        if (paths.Length > 0) ((IBufferRemap)s).Remap(to, b => Remap(b, paths, map));
                    }
                }
                if (names.TryGetValue(e.Index, out var n)) names[to] = n;
            }
            return map[src];
        }

        internal List<Entity> Group(Entity e)
        {
            var list = new List<Entity> { e };
            if (TryStore(typeof(LinkedEntityGroup)) is BufferStore<LinkedEntityGroup> leg && leg.Has(e.Index))
            {
                var data = leg.Get(e.Index);
                for (int i = 0; i < data.length; i++) if (!list.Contains(data.items[i].Value)) list.Add(data.items[i].Value);
            }
            return list;
        }
    }

    internal interface IBufferRemap { void Remap(int index, Func<object, object> remap); }

    internal sealed class QueryDesc
    {
        public Type[] All = Array.Empty<Type>(), Any = Array.Empty<Type>(), None = Array.Empty<Type>();
        public bool IncludePrefab, IncludeDisabled;

        internal static QueryDesc From(IEnumerable<ComponentType> types, IEnumerable<ComponentType> any = null, IEnumerable<ComponentType> none = null, EntityQueryOptions options = default)
        {
            var list = types?.ToList() ?? new List<ComponentType>();
            var q = new QueryDesc
            {
                All = list.Where(c => c.AccessModeType != ComponentType.AccessMode.Exclude).Select(c => c.Type).Distinct().ToArray(),
                None = list.Where(c => c.AccessModeType == ComponentType.AccessMode.Exclude).Select(c => c.Type)
                    .Concat(none?.Select(c => c.Type) ?? Enumerable.Empty<Type>()).Distinct().ToArray(),
                Any = any?.Select(c => c.Type).Distinct().ToArray() ?? Array.Empty<Type>(),
            };
            q.IncludePrefab = (options & EntityQueryOptions.IncludePrefab) != 0 || q.All.Contains(typeof(Prefab)) || q.Any.Contains(typeof(Prefab));
            q.IncludeDisabled = (options & EntityQueryOptions.IncludeDisabled) != 0 || q.All.Contains(typeof(Disabled)) || q.Any.Contains(typeof(Disabled));
            return q;
        }
        internal string Key => string.Join(",", All.Select(t => t.FullName)) + "|" + string.Join(",", Any.Select(t => t.FullName)) + "|" +
                               string.Join(",", None.Select(t => t.FullName)) + "|" + IncludePrefab + IncludeDisabled;
    }

    public struct EntityManager : IEquatable<EntityManager>
    {
        internal EntityStore m_Store;
        internal EntityManager(EntityStore store) { m_Store = store; }
        internal EntityStore S => m_Store ?? throw new InvalidOperationException("EntityManager has no World.");

        public World World => m_Store?.World;
        public bool Equals(EntityManager other) => m_Store == other.m_Store;
        public override bool Equals(object obj) => obj is EntityManager m && Equals(m);
        public override int GetHashCode() => m_Store?.GetHashCode() ?? 0;
        public static bool operator ==(EntityManager a, EntityManager b) => a.Equals(b);
        public static bool operator !=(EntityManager a, EntityManager b) => !a.Equals(b);

        // Entities
        public Entity CreateEntity() => S.Create();
        public Entity CreateEntity(params ComponentType[] types)
        {
            var e = S.Create();
            foreach (var t in types) S.GetStore(t.Type).AddDefault(e.Index);
            return e;
        }
        public bool Exists(Entity entity) => m_Store != null && S.Exists(entity);
        public Entity Instantiate(Entity srcEntity) => S.Instantiate(srcEntity);
        public void Instantiate(Entity srcEntity, NativeArray<Entity> outputEntities)
        {
            for (int i = 0; i < outputEntities.Length; i++) outputEntities[i] = S.Instantiate(srcEntity);
        }
        public void DestroyEntity(Entity entity)
        {
            if (!S.Exists(entity)) return;
            foreach (var e in S.Group(entity)) S.Destroy(e);
        }
        public void DestroyEntity(NativeArray<Entity> entities) { for (int i = 0; i < entities.Length; i++) DestroyEntity(entities[i]); }
        public void DestroyEntity(EntityQuery query) { foreach (var e in query.Entities()) DestroyEntity(e); }
        public void SetEnabled(Entity entity, bool enabled)
        {
            foreach (var e in S.Group(entity))
            {
                if (!S.Exists(e)) continue;
                if (enabled) S.GetStore(typeof(Disabled)).Remove(e.Index);
                else S.GetStore(typeof(Disabled)).AddDefault(e.Index);
            }
        }
        public void SetName(Entity entity, string name) { S.Check(entity); S.names[entity.Index] = name; }
        public string GetName(Entity entity) => S.names.TryGetValue(entity.Index, out var n) ? n : "";

        // Component presence
        public bool HasComponent<T>(Entity entity) => S.Has(entity, typeof(T));
        public bool HasComponent(Entity entity, ComponentType type) => S.Has(entity, type.Type);
        public bool AddComponent<T>(Entity entity) => AddComponent(entity, typeof(T));
        public bool AddComponent(Entity entity, ComponentType componentType)
        {
            S.Check(entity);
            var s = S.GetStore(componentType.Type);
            if (s.Has(entity.Index)) return false;
            s.AddDefault(entity.Index);
            return true;
        }
        public void AddComponent(Entity entity, ComponentTypes types) { for (int i = 0; i < types.Length; i++) AddComponent(entity, types.GetComponentType(i)); }
        public void AddComponent<T>(EntityQuery query) { foreach (var e in query.Entities()) AddComponent<T>(e); }
        public bool RemoveComponent<T>(Entity entity) => RemoveComponent(entity, typeof(T));
        public bool RemoveComponent(Entity entity, ComponentType componentType)
        {
            if (!S.Has(entity, componentType.Type)) return false;
            S.GetStore(componentType.Type).Remove(entity.Index);
            return true;
        }
        public void RemoveComponent(Entity entity, ComponentTypes types) { for (int i = 0; i < types.Length; i++) RemoveComponent(entity, types.GetComponentType(i)); }
        public void RemoveComponent<T>(EntityQuery query) { foreach (var e in query.Entities()) RemoveComponent<T>(e); }

        // Component data
        public bool AddComponentData<T>(Entity entity, T componentData) where T : struct, IComponentData
        {
            S.Check(entity);
            var s = S.Data<T>();
            bool added = !s.Has(entity.Index);
            s.Set(entity.Index, componentData);
            return added;
        }
        public T GetComponentData<T>(Entity entity) where T : struct, IComponentData
        {
            S.Check(entity);
            var s = S.TryStore(typeof(T)) as DataStore<T>;
            if (s == null || !s.Has(entity.Index)) throw new ArgumentException($"{entity} has no {typeof(T).Name}.");
            return s.Ref(entity.Index);
        }
        public void SetComponentData<T>(Entity entity, T componentData) where T : struct, IComponentData
        {
            S.Check(entity);
            var s = S.TryStore(typeof(T)) as DataStore<T>;
            if (s == null || !s.Has(entity.Index)) throw new ArgumentException($"{entity} has no {typeof(T).Name}.");
            s.Ref(entity.Index) = componentData;
        }

        // Buffers
        public DynamicBuffer<T> AddBuffer<T>(Entity entity) where T : struct, IBufferElementData
        {
            S.Check(entity);
            var s = (BufferStore<T>)S.GetStore(typeof(T));
            // An existing buffer of this type is replaced by a new empty one, whereas Unity's
            // AddBuffer on an entity that already has the buffer returns the existing buffer with
            // its contents.
            s.SetBoxed(entity.Index, new BufferData<T>());
            // The returned buffer wraps the stored BufferData object, so it stays usable after
            // later structural changes, whereas Unity invalidates such a buffer and throws on its
            // next access.
            return new DynamicBuffer<T>(s.Get(entity.Index));
        }
        public DynamicBuffer<T> GetBuffer<T>(Entity entity, bool isReadOnly = false) where T : struct, IBufferElementData
        {
            S.Check(entity);
            if (!(S.TryStore(typeof(T)) is BufferStore<T> s) || !s.Has(entity.Index)) throw new ArgumentException($"{entity} has no buffer {typeof(T).Name}.");
            return new DynamicBuffer<T>(s.Get(entity.Index));
        }

        // Shared components
        public void AddSharedComponentData<T>(Entity entity, T componentData) where T : struct, ISharedComponentData
        {
            S.Check(entity);
            S.GetStore(typeof(T)).SetBoxed(entity.Index, componentData);
        }
        public void SetSharedComponentData<T>(Entity entity, T componentData) where T : struct, ISharedComponentData
        {
            if (!S.Has(entity, typeof(T))) throw new ArgumentException($"{entity} has no {typeof(T).Name}.");
            S.GetStore(typeof(T)).SetBoxed(entity.Index, componentData);
        }
        public T GetSharedComponentData<T>(Entity entity) where T : struct, ISharedComponentData
        {
            if (!S.Has(entity, typeof(T))) throw new ArgumentException($"{entity} has no {typeof(T).Name}.");
            return (T)S.GetStore(typeof(T)).GetBoxed(entity.Index);
        }

        // Component objects (UnityEngine components and managed classes)
        public void AddComponentObject(Entity entity, object componentData)
        {
            S.Check(entity);
            if (componentData == null) throw new ArgumentNullException(nameof(componentData));
            // The object is stored under its own type and each base type up to, but not including,
            // Component, UnityEngine.Object or object, so GetComponentObject also works with a
            // base class, whereas Unity registers it only under its exact type.
            for (var t = componentData.GetType(); t != null && t != typeof(object) && t != typeof(UnityEngine.Object) && t != typeof(UnityEngine.Component); t = t.BaseType)
                S.GetStore(t).SetBoxed(entity.Index, componentData);
        }
        public T GetComponentObject<T>(Entity entity)
        {
            S.Check(entity);
            if (!S.Has(entity, typeof(T))) throw new ArgumentException($"{entity} has no {typeof(T).Name}.");
            return (T)S.GetStore(typeof(T)).GetBoxed(entity.Index);
        }

        // Queries
        public EntityQuery CreateEntityQuery(params ComponentType[] requiredComponents) => new EntityQuery(S, QueryDesc.From(requiredComponents));
        public EntityQuery CreateEntityQuery(params EntityQueryDesc[] queriesDesc) => EntityQuery.FromDescs(S, queriesDesc);

        /// <summary>
        /// Empty, because jobs in these stubs finish when scheduled and there is nothing to wait
        /// for, whereas Unity's version blocks until every running job completes.
        /// </summary>
        public void CompleteAllJobs() { }
    }
}
