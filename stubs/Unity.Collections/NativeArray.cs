// Stand-in for Unity.Collections.NativeArray<T> (Unity engine): a view over native memory (NativeMemory), so element pointers stay valid until Dispose.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Unity.Collections.LowLevel.Unsafe;

namespace Unity.Collections
{
    public unsafe struct NativeArray<T> : IDisposable, IEnumerable<T>, IEquatable<NativeArray<T>> where T : struct
    {
        internal void* m_Buffer;
        internal int m_Length;
        internal Allocator m_AllocatorLabel;

        public NativeArray(int length, Allocator allocator, NativeArrayOptions options = NativeArrayOptions.ClearMemory)
        {
            Allocate(length, allocator, out this);
            if (options == NativeArrayOptions.ClearMemory) NativeMemory.Clear(m_Buffer, (nuint)((long)length * Unsafe.SizeOf<T>()));
        }

        public NativeArray(T[] array, Allocator allocator)
        {
            if (array == null) throw new ArgumentNullException(nameof(array));
            Allocate(array.Length, allocator, out this);
            CopyFrom(array);
        }

        public NativeArray(NativeArray<T> array, Allocator allocator)
        {
            Allocate(array.Length, allocator, out this);
            Copy(array, this);
        }

        static void Allocate(int length, Allocator allocator, out NativeArray<T> array)
        {
            if (allocator <= Allocator.None) throw new ArgumentException("Allocator must be Temp, TempJob or Persistent", nameof(allocator));
            if (length < 0) throw new ArgumentOutOfRangeException(nameof(length), "Length must be >= 0");
            if (RuntimeHelpers.IsReferenceOrContainsReferences<T>())
                throw new InvalidOperationException($"{typeof(T)} used in NativeArray<{typeof(T)}> must be unmanaged (contain no managed types).");
            array = default;
            // Every allocator label gets the same heap block here, so a Temp array lives until
            // Dispose, unlike Unity, where Temp memory is released at the end of the frame. A size
            // above int.MaxValue bytes is allocated here, whereas Unity throws
            // ArgumentOutOfRangeException for it.
            array.m_Buffer = NativeMemory.AlignedAlloc((nuint)Math.Max(1L, (long)length * Unsafe.SizeOf<T>()), 16);
            array.m_Length = length;
            array.m_AllocatorLabel = allocator;
        }

        public int Length => m_Length;
        public bool IsCreated => m_Buffer != null;

        /// <summary>
        /// This stub has no safety handle, so no job-dependency or read-only checks are made on
        /// access, unlike Unity's editor builds, which throw on such misuse.
        /// </summary>
        public T this[int index]
        {
            get { CheckIndex(index); return Unsafe.Add(ref Unsafe.AsRef<T>(m_Buffer), index); }
            set { CheckIndex(index); Unsafe.Add(ref Unsafe.AsRef<T>(m_Buffer), index) = value; }
        }

        void CheckIndex(int index)
        {
            if (m_Buffer == null) throw new ObjectDisposedException("The NativeArray has been deallocated, it is not allowed to access it");
            if ((uint)index >= (uint)m_Length) throw new IndexOutOfRangeException($"Index {index} is out of range of '{m_Length}' Length.");
        }

        public void Dispose()
        {
            if (m_Buffer == null) throw new ObjectDisposedException("The NativeArray is already disposed.");
            if (m_AllocatorLabel <= Allocator.None) throw new InvalidOperationException("The NativeArray can not be Disposed because it was not allocated with a valid allocator.");
            NativeMemory.AlignedFree(m_Buffer);
            m_Buffer = null;
            m_Length = 0;
        }

        public void CopyFrom(T[] array)
        {
            if (array.Length != m_Length) throw new ArgumentException("source and destination length must be the same");
            for (int i = 0; i < m_Length; i++) this[i] = array[i];
        }
        public void CopyFrom(NativeArray<T> array) => Copy(array, this);
        public void CopyTo(T[] array)
        {
            if (array.Length != m_Length) throw new ArgumentException("source and destination length must be the same");
            for (int i = 0; i < m_Length; i++) array[i] = this[i];
        }
        public void CopyTo(NativeArray<T> array) => Copy(this, array);
        public T[] ToArray()
        {
            var array = new T[m_Length];
            CopyTo(array);
            return array;
        }

        public static void Copy(NativeArray<T> src, NativeArray<T> dst)
        {
            if (src.Length != dst.Length) throw new ArgumentException("source and destination length must be the same");
            Buffer.MemoryCopy(src.m_Buffer, dst.m_Buffer, (long)dst.m_Length * Unsafe.SizeOf<T>(), (long)src.m_Length * Unsafe.SizeOf<T>());
        }

        public Enumerator GetEnumerator() => new Enumerator(ref this);
        IEnumerator<T> IEnumerable<T>.GetEnumerator() => GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public struct Enumerator : IEnumerator<T>
        {
            NativeArray<T> m_Array;
            int m_Index;
            public Enumerator(ref NativeArray<T> array) { m_Array = array; m_Index = -1; }
            public bool MoveNext() => ++m_Index < m_Array.m_Length;
            public void Reset() => m_Index = -1;
            public T Current => m_Array[m_Index];
            object IEnumerator.Current => Current;
            public void Dispose() { }
        }

        public bool Equals(NativeArray<T> other) => m_Buffer == other.m_Buffer && m_Length == other.m_Length;
        public override bool Equals(object obj) => obj is NativeArray<T> other && Equals(other);
        public override int GetHashCode() => HashCode.Combine((IntPtr)m_Buffer, m_Length);
        public static bool operator ==(NativeArray<T> left, NativeArray<T> right) => left.Equals(right);
        public static bool operator !=(NativeArray<T> left, NativeArray<T> right) => !left.Equals(right);
    }
}
