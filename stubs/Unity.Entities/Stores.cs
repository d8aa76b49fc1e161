// Stand-in for the chunk storage of Unity.Entities (Unity Entities 0.51): here one store per component type, keyed by entity index.
using System;
using System.Collections.Generic;

namespace Unity.Entities
{
    internal enum StoreKind { Data, Buffer, Shared, Managed }

    /// <summary>All entities that have one component type, with their values.</summary>
    internal abstract class Store
    {
        public Type Type;
        public StoreKind Kind;
        public abstract int Count { get; }
        public abstract int EntityIndexAt(int dense);
        public abstract bool Has(int index);
        public abstract void Remove(int index);
        public abstract void AddDefault(int index);
        /// <summary>Gives entity <paramref name="to"/> a copy of the value of entity <paramref name="from"/>.</summary>
        public abstract void Copy(int from, int to);
        public abstract object GetBoxed(int index);
        public abstract void SetBoxed(int index, object value);

        internal static Store Create(Type t)
        {
            Store s;
            if (typeof(IBufferElementData).IsAssignableFrom(t))
                s = (Store)Activator.CreateInstance(typeof(BufferStore<>).MakeGenericType(t));
            else if (t.IsValueType && !typeof(ISharedComponentData).IsAssignableFrom(t))
                s = (Store)Activator.CreateInstance(typeof(DataStore<>).MakeGenericType(t));
            else
                s = new ObjectStore { Kind = typeof(ISharedComponentData).IsAssignableFrom(t) ? StoreKind.Shared : StoreKind.Managed };
            s.Type = t;
            return s;
        }
    }

    /// <summary>Unmanaged component data: a dense array of values plus entity index -> slot.</summary>
    internal sealed class DataStore<T> : Store where T : struct
    {
        public T[] dense = new T[16];
        int[] owners = new int[16];
        int[] sparse = new int[16];   // slot + 1, 0 = absent
        int count;

        public DataStore() { Kind = StoreKind.Data; }
        public override int Count => count;
        public override int EntityIndexAt(int d) => owners[d];
        public override bool Has(int index) => index < sparse.Length && sparse[index] != 0;
        public int Slot(int index) => sparse[index] - 1;
        public ref T Ref(int index) => ref dense[sparse[index] - 1];

        public override void AddDefault(int index) => Set(index, default);
        public void Set(int index, T value)
        {
            if (Has(index)) { dense[sparse[index] - 1] = value; return; }
            if (index >= sparse.Length) Array.Resize(ref sparse, Math.Max(index + 1, sparse.Length * 2));
            if (count == dense.Length) { Array.Resize(ref dense, count * 2); Array.Resize(ref owners, count * 2); }
            dense[count] = value;
            owners[count] = index;
            sparse[index] = ++count;
        }
        public override void Remove(int index)
        {
            if (!Has(index)) return;
            int slot = sparse[index] - 1, last = --count;
            if (slot != last)
            {
                dense[slot] = dense[last];
                owners[slot] = owners[last];
                sparse[owners[slot]] = slot + 1;
            }
            dense[last] = default;
            sparse[index] = 0;
        }
        public override void Copy(int from, int to) => Set(to, Ref(from));
        public override object GetBoxed(int index) => Ref(index);
        public override void SetBoxed(int index, object value) => Set(index, (T)value);
    }

    /// <summary>Shared components, managed components and component objects: one object per entity.</summary>
    internal class ObjectStore : Store
    {
        /// <summary>
        /// Shared component values are held once per entity here, not once per distinct value as in
        /// Unity, where entities are also grouped into chunks by that value.
        /// </summary>
        protected readonly Dictionary<int, object> values = new Dictionary<int, object>();
        readonly List<int> order = new List<int>();
        public override int Count => values.Count;
        public override int EntityIndexAt(int d) { if (order.Count != values.Count) Reorder(); return order[d]; }
        void Reorder() { order.Clear(); order.AddRange(values.Keys); }
        public override bool Has(int index) => values.ContainsKey(index);
        public override void Remove(int index) { if (values.Remove(index)) order.Clear(); }
        public override void AddDefault(int index) { if (!Has(index)) SetBoxed(index, Type.IsValueType ? Activator.CreateInstance(Type) : null); }
        public override void Copy(int from, int to) => SetBoxed(to, values[from]);
        public override object GetBoxed(int index) => values[index];
        public override void SetBoxed(int index, object value) { if (!values.ContainsKey(index)) order.Clear(); values[index] = value; }
    }

    internal sealed class BufferStore<T> : ObjectStore, IBufferRemap where T : struct
    {
        public void Remap(int index, Func<object, object> remap)
        {
            var d = Get(index);
            for (int i = 0; i < d.length; i++) d.items[i] = (T)remap(d.items[i]);
        }
        public BufferStore() { Kind = StoreKind.Buffer; }
        public override void AddDefault(int index) { if (!Has(index)) SetBoxed(index, new BufferData<T>()); }
        public override void Copy(int from, int to) => SetBoxed(to, ((BufferData<T>)values[from]).Clone());
        public BufferData<T> Get(int index) => (BufferData<T>)values[index];
    }

    /// <summary>The element storage behind a DynamicBuffer.</summary>
    internal sealed class BufferData<T> where T : struct
    {
        public T[] items = new T[4];
        public int length;
        public BufferData<T> Clone() => new BufferData<T> { items = (T[])items.Clone(), length = length };
        public void EnsureCapacity(int n) { if (n > items.Length) Array.Resize(ref items, Math.Max(n, items.Length * 2)); }
    }
}
