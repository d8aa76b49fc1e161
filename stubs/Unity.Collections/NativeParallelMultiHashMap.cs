// Stand-in for Unity.Collections.NativeParallelMultiHashMap<TKey, TValue> (Collections package): several values per key, shared by every copy; a key's values come back newest first, as in Unity.
using System;
using System.Collections.Generic;

namespace Unity.Collections
{
    public struct NativeParallelMultiHashMap<TKey, TValue> : IDisposable
        where TKey : struct, IEquatable<TKey> where TValue : struct
    {
        internal sealed class Data
        {
            public readonly Dictionary<TKey, List<TValue>> Map = new Dictionary<TKey, List<TValue>>();
            public int Count;
            public int Capacity;
            public bool Disposed;

            public void Add(TKey key, TValue item)
            {
                if (!Map.TryGetValue(key, out var list)) Map.Add(key, list = new List<TValue>());
                list.Add(item);
                Count++;
                if (Count > Capacity) Capacity = Math.Max(Capacity * 2, Count);
            }
        }

        Data m_Data;

        public NativeParallelMultiHashMap(int capacity, Allocator allocator)
        {
            if (allocator <= Allocator.None) throw new ArgumentException("Allocator must be Temp, TempJob or Persistent", nameof(allocator));
            // The allocator is only checked here; the lists are managed, so a Temp map is not
            // released at frame end as it is in Unity.
            m_Data = new Data { Capacity = capacity };
        }

        Data D => m_Data != null && !m_Data.Disposed ? m_Data : throw new ObjectDisposedException("The NativeParallelMultiHashMap has been deallocated, it is not allowed to access it");

        public bool IsCreated => m_Data != null;
        public bool IsEmpty => D.Count == 0;
        public int Count() => D.Count;
        public int Capacity { get => D.Capacity; set => D.Capacity = Math.Max(value, D.Count); }

        public void Add(TKey key, TValue item) => D.Add(key, item);
        public bool ContainsKey(TKey key) => D.Map.ContainsKey(key);

        public int Remove(TKey key)
        {
            if (!D.Map.Remove(key, out var list)) return 0;
            D.Count -= list.Count;
            return list.Count;
        }

        public void Clear() { D.Map.Clear(); D.Count = 0; }

        public bool TryGetFirstValue(TKey key, out TValue item, out NativeParallelMultiHashMapIterator<TKey> it)
        {
            it = new NativeParallelMultiHashMapIterator<TKey> { key = key, NextEntryIndex = -1, EntryIndex = -1 };
            if (D.Map.TryGetValue(key, out var list) && list.Count > 0)
            {
                it.NextEntryIndex = list.Count - 1;
                return TryGetNextValue(out item, ref it);
            }
            item = default;
            return false;
        }

        public bool TryGetNextValue(out TValue item, ref NativeParallelMultiHashMapIterator<TKey> it)
        {
            item = default;
            if (it.NextEntryIndex < 0 || !D.Map.TryGetValue(it.key, out var list) || it.NextEntryIndex >= list.Count) return false;
            it.EntryIndex = it.NextEntryIndex--;
            item = list[it.EntryIndex];
            return true;
        }

        public NativeArray<TKey> GetKeyArray(Allocator allocator)
        {
            var result = new NativeArray<TKey>(D.Count, allocator, NativeArrayOptions.UninitializedMemory);
            int i = 0;
            foreach (var pair in D.Map)
                for (int k = 0; k < pair.Value.Count; k++) result[i++] = pair.Key;
            return result;
        }

        public void Dispose()
        {
            D.Map.Clear();
            m_Data.Disposed = true;
            m_Data = null;
        }

        public ParallelWriter AsParallelWriter() => new ParallelWriter(D);

        public struct ParallelWriter
        {
            readonly Data m_Data;
            internal ParallelWriter(Data data) { m_Data = data; }
            /// <summary>
            /// Adds to the lists and bumps Count with no locking, unlike Unity's parallel writer,
            /// which adds atomically from several threads.
            /// </summary>
            public void Add(TKey key, TValue item)
            {
                if (m_Data.Count >= m_Data.Capacity) throw new InvalidOperationException("HashMap is full");
                m_Data.Add(key, item);
            }
        }
    }

    public struct NativeParallelMultiHashMapIterator<TKey> where TKey : struct
    {
        internal TKey key;
        internal int NextEntryIndex;
        internal int EntryIndex;
    }
}
