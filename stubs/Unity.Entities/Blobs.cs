// Stand-in for Unity.Entities blob assets (Unity Entities 0.51): BlobBuilder, BlobAssetReference, BlobArray, BlobPtr, BlobAssetStore.
// As in Unity, a blob is one block of native memory and BlobArray/BlobPtr hold offsets relative to their own address, so they
// must be reached by reference (blob.Value.array[i]), never copied out.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Unity.Collections;

namespace Unity.Entities
{
    public unsafe struct BlobAssetReference<T> : IEquatable<BlobAssetReference<T>> where T : struct
    {
        internal void* m_Ptr;
        const int Header = 16;

        public bool IsCreated => m_Ptr != null;
        public ref T Value
        {
            get
            {
                if (m_Ptr == null) throw new InvalidOperationException("The BlobAssetReference is null.");
                return ref Unsafe.AsRef<T>(m_Ptr);
            }
        }
        public void* GetUnsafePtr() => m_Ptr;
        public static BlobAssetReference<T> Null => default;

        internal static BlobAssetReference<T> Allocate(long size, out byte* data)
        {
            var block = (byte*)NativeMemory.AlignedAlloc((nuint)(size + Header), 16);
            NativeMemory.Clear(block, (nuint)(size + Header));
            data = block + Header;
            return new BlobAssetReference<T> { m_Ptr = data };
        }
        public static BlobAssetReference<T> Create(T value)
        {
            var r = Allocate(Unsafe.SizeOf<T>(), out var data);
            Unsafe.Write(data, value);
            return r;
        }
        public void Dispose()
        {
            if (m_Ptr == null) throw new InvalidOperationException("The BlobAssetReference is null.");
            NativeMemory.AlignedFree((byte*)m_Ptr - Header);
            m_Ptr = null;
        }

        public bool Equals(BlobAssetReference<T> other) => m_Ptr == other.m_Ptr;
        public override bool Equals(object obj) => obj is BlobAssetReference<T> o && Equals(o);
        public override int GetHashCode() => ((IntPtr)m_Ptr).GetHashCode();
        public static bool operator ==(BlobAssetReference<T> a, BlobAssetReference<T> b) => a.m_Ptr == b.m_Ptr;
        public static bool operator !=(BlobAssetReference<T> a, BlobAssetReference<T> b) => a.m_Ptr != b.m_Ptr;
    }

    public unsafe struct BlobArray<T> where T : struct
    {
        internal int m_OffsetPtr;
        internal int m_Length;

        public int Length => m_Length;
        public void* GetUnsafePtr() => m_Length == 0 ? null : (byte*)Unsafe.AsPointer(ref m_OffsetPtr) + m_OffsetPtr;
        public ref T this[int index]
        {
            get
            {
                if ((uint)index >= (uint)m_Length) throw new IndexOutOfRangeException($"Index {index} is out of range of '{m_Length}' Length.");
                return ref Unsafe.Add(ref Unsafe.AsRef<T>(GetUnsafePtr()), index);
            }
        }
        public T[] ToArray()
        {
            var result = new T[m_Length];
            for (int i = 0; i < m_Length; i++) result[i] = this[i];
            return result;
        }
    }

    public unsafe struct BlobPtr<T> where T : struct
    {
        internal int m_OffsetPtr;
        public bool IsValid => m_OffsetPtr != 0;
        public ref T Value => ref Unsafe.AsRef<T>((byte*)Unsafe.AsPointer(ref m_OffsetPtr) + m_OffsetPtr);
    }

    public unsafe struct BlobBuilderArray<T> where T : struct
    {
        readonly void* data;
        readonly int length;
        internal BlobBuilderArray(void* data, int length) { this.data = data; this.length = length; }
        public int Length => length;
        public void* GetUnsafePtr() => data;
        public ref T this[int index]
        {
            get
            {
                if ((uint)index >= (uint)length) throw new IndexOutOfRangeException($"Index {index} is out of range of '{length}' Length.");
                return ref Unsafe.Add(ref Unsafe.AsRef<T>(data), index);
            }
        }
    }

    /// <summary>Each allocation is its own block; CreateBlobAssetReference lays them out in one block and fixes the offsets.</summary>
    public unsafe struct BlobBuilder : IDisposable
    {
        sealed class Data
        {
            public readonly List<(IntPtr ptr, long size)> blocks = new List<(IntPtr, long)>();
            public readonly List<(IntPtr field, int target)> patches = new List<(IntPtr, int)>();
        }
        Data data;

        /// <summary>
        /// Both arguments are ignored here. Each allocation gets its own aligned block, whereas
        /// Unity carves allocations out of chunks of chunkSize taken from the given allocator.
        /// </summary>
        public BlobBuilder(Allocator allocator, int chunkSize = 65536) { data = new Data(); }

        byte* Block(long size)
        {
            var p = (byte*)NativeMemory.AlignedAlloc((nuint)Math.Max(size, 1), 16);
            NativeMemory.Clear(p, (nuint)Math.Max(size, 1));
            data.blocks.Add(((IntPtr)p, size));
            return p;
        }

        public ref T ConstructRoot<T>() where T : struct
        {
            if (data.blocks.Count > 0) throw new InvalidOperationException("ConstructRoot can only be called once.");
            return ref Unsafe.AsRef<T>(Block(Unsafe.SizeOf<T>()));
        }
        public BlobBuilderArray<T> Allocate<T>(ref BlobArray<T> ptr, int length) where T : struct
        {
            var p = Block((long)Unsafe.SizeOf<T>() * length);
            ptr.m_Length = length;
            data.patches.Add(((IntPtr)Unsafe.AsPointer(ref ptr.m_OffsetPtr), data.blocks.Count - 1));
            return new BlobBuilderArray<T>(p, length);
        }
        public ref T Allocate<T>(ref BlobPtr<T> ptr) where T : struct
        {
            var p = Block(Unsafe.SizeOf<T>());
            data.patches.Add(((IntPtr)Unsafe.AsPointer(ref ptr.m_OffsetPtr), data.blocks.Count - 1));
            return ref Unsafe.AsRef<T>(p);
        }

        /// <summary>
        /// The allocator is ignored here; the blob always comes from NativeMemory and is freed only
        /// by BlobAssetReference.Dispose.
        /// </summary>
        public BlobAssetReference<T> CreateBlobAssetReference<T>(Allocator allocator) where T : struct
        {
            if (data.blocks.Count == 0) throw new InvalidOperationException("ConstructRoot was not called.");
            var offsets = new long[data.blocks.Count];
            long total = 0;
            for (int i = 0; i < offsets.Length; i++) { offsets[i] = total; total += (data.blocks[i].size + 15) & ~15L; }
            var result = BlobAssetReference<T>.Allocate(total, out var dst);
            for (int i = 0; i < offsets.Length; i++)
                Buffer.MemoryCopy((void*)data.blocks[i].ptr, dst + offsets[i], data.blocks[i].size, data.blocks[i].size);
            foreach (var (field, target) in data.patches)
            {
                int b = data.blocks.FindIndex(x => (long)field >= (long)x.ptr && (long)field < (long)x.ptr + x.size);
                if (b < 0) throw new InvalidOperationException("BlobBuilder.Allocate was given a field outside the blob.");
                var at = dst + offsets[b] + ((long)field - (long)data.blocks[b].ptr);
                *(int*)at = (int)(dst + offsets[target] - at);
            }
            return result;
        }

        public void Dispose()
        {
            if (data == null) return;
            foreach (var (ptr, _) in data.blocks) NativeMemory.AlignedFree((void*)ptr);
            data.blocks.Clear();
            data = null;
        }
    }

    /// <summary>Unity's cache of blobs made during conversion; here nothing is shared through it.</summary>
    public class BlobAssetStore : IDisposable
    {
        /// <summary>
        /// Both bodies are empty, so unlike Unity's store, which disposes the blobs it has cached,
        /// nothing is freed here.
        /// </summary>
        public void ResetCache(bool disposeAllBlobAssets) { }
        public void Dispose() { }
    }
}
