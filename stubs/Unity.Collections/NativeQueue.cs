// Stand-in for Unity.Collections.NativeQueue<T> (Collections package): a Queue shared by every copy; the parallel writer enqueues straight into it.
using System;
using System.Collections.Generic;

namespace Unity.Collections
{
    public struct NativeQueue<T> : IDisposable where T : struct
    {
        internal sealed class Data
        {
            public readonly Queue<T> Queue = new Queue<T>();
            public bool Disposed;
        }

        Data m_Data;

        public NativeQueue(Allocator allocator)
        {
            if (allocator <= Allocator.None) throw new ArgumentException("Allocator must be Temp, TempJob or Persistent", nameof(allocator));
            m_Data = new Data();
        }

        Data D => m_Data != null && !m_Data.Disposed ? m_Data : throw new ObjectDisposedException("The NativeQueue has been deallocated, it is not allowed to access it");

        public bool IsCreated => m_Data != null;
        public int Count => D.Queue.Count;
        public bool IsEmpty() => D.Queue.Count == 0;

        public void Enqueue(T value) => D.Queue.Enqueue(value);
        public T Dequeue() => D.Queue.Count > 0 ? D.Queue.Dequeue() : throw new InvalidOperationException("Trying to dequeue from an empty queue");
        public bool TryDequeue(out T item) => D.Queue.TryDequeue(out item);
        public T Peek() => D.Queue.Count > 0 ? D.Queue.Peek() : throw new InvalidOperationException("Trying to peek into an empty queue");
        public void Clear() => D.Queue.Clear();

        public NativeArray<T> ToArray(Allocator allocator) => new NativeArray<T>(D.Queue.ToArray(), allocator);

        public void Dispose()
        {
            D.Queue.Clear();
            m_Data.Disposed = true;
            m_Data = null;
        }

        public ParallelWriter AsParallelWriter() => new ParallelWriter(D);

        public struct ParallelWriter
        {
            readonly Data m_Data;
            internal ParallelWriter(Data data) { m_Data = data; }
            /// <summary>
            /// A plain Queue.Enqueue with no locking, unlike Unity's writer, which several threads
            /// may use at once.
            /// </summary>
            public void Enqueue(T value) => m_Data.Queue.Enqueue(value);
        }
    }
}
