// Stand-in for Unity.Collections.NativeList<T> (Collections package): a growable list in native memory; copies share the list, AsArray aliases its buffer.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Unity.Collections.LowLevel.Unsafe;

namespace Unity.Collections
{
    public unsafe struct NativeList<T> : IDisposable, IEnumerable<T> where T : unmanaged
    {
        internal struct ListData
        {
            public void* Ptr;
            public int Length;
            public int Capacity;
        }

        ListData* m_ListData;
        Allocator m_Allocator;

        public NativeList(Allocator allocator) : this(1, allocator) { }

        public NativeList(int initialCapacity, Allocator allocator)
        {
            if (allocator <= Allocator.None) throw new ArgumentException("Allocator must be Temp, TempJob or Persistent", nameof(allocator));
            if (initialCapacity < 0) throw new ArgumentOutOfRangeException(nameof(initialCapacity), "Capacity must be >= 0");
            m_Allocator = allocator;
            // The allocator is kept in m_Allocator, but the memory always comes from NativeMemory
            // and is freed only by Dispose, so a Temp list is not released at frame end as it is
            // in Unity.
            m_ListData = (ListData*)NativeMemory.AllocZeroed((nuint)sizeof(ListData));
            SetCapacity(m_ListData, Math.Max(initialCapacity, 1));
        }

        static void SetCapacity(ListData* data, int capacity)
        {
            void* ptr = NativeMemory.AlignedAlloc((nuint)((long)capacity * sizeof(T)), 16);
            if (data->Ptr != null)
            {
                Buffer.MemoryCopy(data->Ptr, ptr, (long)capacity * sizeof(T), (long)data->Length * sizeof(T));
                NativeMemory.AlignedFree(data->Ptr);
            }
            data->Ptr = ptr;
            data->Capacity = capacity;
        }

        ListData* Data
        {
            get
            {
                if (m_ListData == null) throw new ObjectDisposedException("The NativeList has been deallocated, it is not allowed to access it");
                return m_ListData;
            }
        }

        public bool IsCreated => m_ListData != null;
        public bool IsEmpty => Data->Length == 0;

        public int Length
        {
            get => Data->Length;
            set => Resize(value, NativeArrayOptions.ClearMemory);
        }

        public int Capacity
        {
            get => Data->Capacity;
            set
            {
                var data = Data;
                if (value < data->Length) throw new ArgumentOutOfRangeException(nameof(value), $"Capacity {value} must be >= Length {data->Length}");
                if (value != data->Capacity) SetCapacity(data, Math.Max(value, 1));
            }
        }

        public T this[int index]
        {
            get => ElementAt(index);
            set => ElementAt(index) = value;
        }

        public ref T ElementAt(int index)
        {
            var data = Data;
            if ((uint)index >= (uint)data->Length) throw new IndexOutOfRangeException($"Index {index} is out of range in NativeList of '{data->Length}' Length.");
            return ref ((T*)data->Ptr)[index];
        }

        public void Add(in T value)
        {
            var data = Data;
            if (data->Length == data->Capacity) SetCapacity(data, data->Capacity * 2);
            ((T*)data->Ptr)[data->Length++] = value;
        }

        public void AddNoResize(T value) => AddNoResize(Data, value);

        static void AddNoResize(ListData* data, T value)
        {
            if (data->Length >= data->Capacity) throw new Exception($"AddNoResize assumes that list capacity is sufficient (Capacity {data->Capacity}, Length {data->Length})!");
            ((T*)data->Ptr)[data->Length++] = value;
        }

        public void AddRange(NativeArray<T> array)
        {
            for (int i = 0; i < array.Length; i++) Add(array[i]);
        }

        public void RemoveAt(int index)
        {
            var data = Data;
            if ((uint)index >= (uint)data->Length) throw new IndexOutOfRangeException($"Index {index} is out of range in NativeList of '{data->Length}' Length.");
            T* p = (T*)data->Ptr;
            for (int i = index; i < data->Length - 1; i++) p[i] = p[i + 1];
            data->Length--;
        }

        public void Clear() => Data->Length = 0;

        public void Resize(int length, NativeArrayOptions options)
        {
            var data = Data;
            if (length < 0) throw new ArgumentOutOfRangeException(nameof(length), "Length must be >= 0");
            if (length > data->Capacity) SetCapacity(data, length);
            if (options == NativeArrayOptions.ClearMemory && length > data->Length)
                NativeMemory.Clear((T*)data->Ptr + data->Length, (nuint)((long)(length - data->Length) * sizeof(T)));
            data->Length = length;
        }

        public void ResizeUninitialized(int length) => Resize(length, NativeArrayOptions.UninitializedMemory);

        public NativeArray<T> AsArray() => NativeArrayUnsafeUtility.ConvertExistingDataToNativeArray<T>(Data->Ptr, Data->Length, Allocator.None);

        public static implicit operator NativeArray<T>(NativeList<T> nativeList) => nativeList.AsArray();

        public T[] ToArray() => AsArray().ToArray();

        public NativeArray<T> ToArray(Allocator allocator) => new NativeArray<T>(AsArray(), allocator);

        public void Dispose()
        {
            var data = Data;
            NativeMemory.AlignedFree(data->Ptr);
            NativeMemory.Free(data);
            m_ListData = null;
        }

        public NativeArray<T>.Enumerator GetEnumerator()
        {
            var array = AsArray();
            return new NativeArray<T>.Enumerator(ref array);
        }
        IEnumerator<T> IEnumerable<T>.GetEnumerator() => GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public ParallelWriter AsParallelWriter() => new ParallelWriter(Data);

        public struct ParallelWriter
        {
            readonly ListData* m_Data;
            internal ParallelWriter(ListData* data) { m_Data = data; }
            /// <summary>
            /// The slot is taken with a plain Length increment, unlike Unity's ParallelWriter,
            /// which reserves it with an atomic add so that several threads can add at once.
            /// </summary>
            public void AddNoResize(T value) => NativeList<T>.AddNoResize(m_Data, value);
        }
    }
}
