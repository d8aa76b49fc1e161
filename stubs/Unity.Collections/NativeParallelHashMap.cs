// Stand-in for Unity.Collections.NativeParallelHashMap<TKey, TValue> (Collections package): a Dictionary shared by every copy; the parallel writer adds straight into it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Unity.Collections
{
    public struct NativeParallelHashMap<TKey, TValue> : IDisposable, IEnumerable<KeyValue<TKey, TValue>>
        where TKey : struct, IEquatable<TKey> where TValue : struct
    {
        internal sealed class Data
        {
            public readonly Dictionary<TKey, TValue> Map = new Dictionary<TKey, TValue>();
            public int Capacity;
            public bool Disposed;
        }

        Data m_Data;

        public NativeParallelHashMap(int capacity, Allocator allocator)
        {
            if (allocator <= Allocator.None) throw new ArgumentException("Allocator must be Temp, TempJob or Persistent", nameof(allocator));
            if (capacity < 0) throw new ArgumentOutOfRangeException(nameof(capacity), "Capacity must be >= 0");
            // The allocator is only checked here; the entries live in a managed Dictionary, so a
            // Temp map is not released at frame end as it is in Unity.
            m_Data = new Data { Capacity = capacity };
        }

        Data D => m_Data != null && !m_Data.Disposed ? m_Data : throw new ObjectDisposedException("The NativeParallelHashMap has been deallocated, it is not allowed to access it");

        public bool IsCreated => m_Data != null;
        public bool IsEmpty => D.Map.Count == 0;
        public int Count() => D.Map.Count;

        public int Capacity
        {
            get => D.Capacity;
            set
            {
                if (value < D.Map.Count) throw new InvalidOperationException("Shrinking a hash map is not supported");
                D.Capacity = value;
            }
        }

        public bool TryAdd(TKey key, TValue item)
        {
            var d = D;
            if (!d.Map.TryAdd(key, item)) return false;
            if (d.Map.Count > d.Capacity) d.Capacity = Math.Max(d.Capacity * 2, d.Map.Count);
            return true;
        }

        public void Add(TKey key, TValue item)
        {
            if (!TryAdd(key, item)) throw new ArgumentException($"An item with the same key has already been added: {key}");
        }

        public bool Remove(TKey key) => D.Map.Remove(key);
        public bool TryGetValue(TKey key, out TValue item) => D.Map.TryGetValue(key, out item);
        public bool ContainsKey(TKey key) => D.Map.ContainsKey(key);
        public void Clear() => D.Map.Clear();

        public TValue this[TKey key]
        {
            get
            {
                if (D.Map.TryGetValue(key, out var value)) return value;
                throw new ArgumentException($"Key: {key} is not present in the NativeParallelHashMap.");
            }
            set
            {
                if (D.Map.ContainsKey(key)) D.Map[key] = value;
                else TryAdd(key, value);
            }
        }

        public NativeArray<TKey> GetKeyArray(Allocator allocator)
        {
            var result = new NativeArray<TKey>(D.Map.Count, allocator, NativeArrayOptions.UninitializedMemory);
            int i = 0;
            foreach (var key in D.Map.Keys) result[i++] = key;
            return result;
        }

        public void Dispose()
        {
            D.Map.Clear();
            m_Data.Disposed = true;
            m_Data = null;
        }

        public Enumerator GetEnumerator() => new Enumerator(D);
        IEnumerator<KeyValue<TKey, TValue>> IEnumerable<KeyValue<TKey, TValue>>.GetEnumerator() => GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public struct Enumerator : IEnumerator<KeyValue<TKey, TValue>>
        {
            readonly Dictionary<TKey, TValue> m_Map;
            Dictionary<TKey, TValue>.KeyCollection.Enumerator m_Keys;
            internal Enumerator(Data data) { m_Map = data.Map; m_Keys = data.Map.Keys.GetEnumerator(); }
            public bool MoveNext() => m_Keys.MoveNext();
            public void Reset() => m_Keys = m_Map.Keys.GetEnumerator();
            public KeyValue<TKey, TValue> Current => new KeyValue<TKey, TValue>(m_Map, m_Keys.Current);
            object IEnumerator.Current => Current;
            public void Dispose() { }
        }

        public ParallelWriter AsParallelWriter() => new ParallelWriter(D);

        public struct ParallelWriter
        {
            readonly Data m_Data;
            internal ParallelWriter(Data data) { m_Data = data; }
            public int Capacity => m_Data.Capacity;
            /// <summary>
            /// Checks and adds on a plain Dictionary with no locking, unlike Unity's parallel
            /// writer, which adds atomically from several threads.
            /// </summary>
            public bool TryAdd(TKey key, TValue item)
            {
                if (m_Data.Map.ContainsKey(key)) return false;
                if (m_Data.Map.Count >= m_Data.Capacity) throw new InvalidOperationException("HashMap is full");
                m_Data.Map.Add(key, item);
                return true;
            }
        }
    }

    // An entry met while enumerating a hash map; Value is a reference into the map, as in Unity.
    public struct KeyValue<TKey, TValue> where TKey : struct, IEquatable<TKey> where TValue : struct
    {
        readonly Dictionary<TKey, TValue> m_Map;
        internal KeyValue(Dictionary<TKey, TValue> map, TKey key) { m_Map = map; Key = key; }
        public TKey Key { get; }
        public ref TValue Value => ref CollectionsMarshal.GetValueRefOrNullRef(m_Map, Key);
    }
}
