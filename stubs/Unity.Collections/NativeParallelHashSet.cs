// Stand-in for Unity.Collections.NativeParallelHashSet<T> (Collections package): a HashSet shared by every copy.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Unity.Collections
{
    public struct NativeParallelHashSet<T> : IDisposable, IEnumerable<T> where T : unmanaged, IEquatable<T>
    {
        internal sealed class Data
        {
            public readonly HashSet<T> Set = new HashSet<T>();
            public int Capacity;
            public bool Disposed;
        }

        Data m_Data;

        public NativeParallelHashSet(int capacity, Allocator allocator)
        {
            if (allocator <= Allocator.None) throw new ArgumentException("Allocator must be Temp, TempJob or Persistent", nameof(allocator));
            m_Data = new Data { Capacity = capacity };
        }

        Data D => m_Data != null && !m_Data.Disposed ? m_Data : throw new ObjectDisposedException("The NativeParallelHashSet has been deallocated, it is not allowed to access it");

        public bool IsCreated => m_Data != null;
        public bool IsEmpty => D.Set.Count == 0;
        public int Count() => D.Set.Count;
        public int Capacity { get => D.Capacity; set => D.Capacity = Math.Max(value, D.Set.Count); }

        public bool Add(T item)
        {
            var d = D;
            if (!d.Set.Add(item)) return false;
            if (d.Set.Count > d.Capacity) d.Capacity = Math.Max(d.Capacity * 2, d.Set.Count);
            return true;
        }

        public bool Remove(T item) => D.Set.Remove(item);
        public bool Contains(T item) => D.Set.Contains(item);
        public void Clear() => D.Set.Clear();

        public NativeArray<T> ToNativeArray(Allocator allocator)
        {
            var result = new NativeArray<T>(D.Set.Count, allocator, NativeArrayOptions.UninitializedMemory);
            int i = 0;
            foreach (var item in D.Set) result[i++] = item;
            return result;
        }

        public void Dispose()
        {
            D.Set.Clear();
            m_Data.Disposed = true;
            m_Data = null;
        }

        public HashSet<T>.Enumerator GetEnumerator() => D.Set.GetEnumerator();
        IEnumerator<T> IEnumerable<T>.GetEnumerator() => GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public ParallelWriter AsParallelWriter() => new ParallelWriter(D);

        public struct ParallelWriter
        {
            readonly Data m_Data;
            internal ParallelWriter(Data data) { m_Data = data; }
            /// <summary>
            /// Checks and adds on a plain HashSet with no locking, unlike Unity's parallel writer,
            /// which adds atomically from several threads.
            /// </summary>
            public bool Add(T item)
            {
                if (m_Data.Set.Contains(item)) return false;
                if (m_Data.Set.Count >= m_Data.Capacity) throw new InvalidOperationException("HashMap is full");
                return m_Data.Set.Add(item);
            }
        }
    }
}
