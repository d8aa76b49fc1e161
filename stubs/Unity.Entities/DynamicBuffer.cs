// Stand-in for Unity.Entities.DynamicBuffer<T> and BufferFromEntity<T> (Unity Entities 0.51).
using System;
using System.Collections;
using System.Collections.Generic;
using Unity.Collections;

namespace Unity.Entities
{
    public struct DynamicBuffer<T> : IEnumerable<T> where T : struct
    {
        readonly BufferData<T> data;
        internal DynamicBuffer(BufferData<T> data) { this.data = data; }

        public bool IsCreated => data != null;
        public int Length
        {
            get => data.length;
            set { data.EnsureCapacity(value); if (value < data.length) Array.Clear(data.items, value, data.length - value); data.length = value; }
        }
        public int Capacity { get => data.items.Length; set => data.EnsureCapacity(value); }
        public T this[int index]
        {
            get { CheckIndex(index); return data.items[index]; }
            set { CheckIndex(index); data.items[index] = value; }
        }
        public ref T ElementAt(int index) { CheckIndex(index); return ref data.items[index]; }
        void CheckIndex(int index) { if ((uint)index >= (uint)data.length) throw new IndexOutOfRangeException($"Index {index} is out of range of '{data.length}' Length."); }

        public int Add(T elem) { data.EnsureCapacity(data.length + 1); data.items[data.length] = elem; return data.length++; }
        /// <summary>
        /// Neither Insert nor RemoveRange checks its index or count, so a bad value shows up as an
        /// exception from Array.Copy or as a wrong Length, whereas Unity's buffer checks bounds
        /// first and throws.
        /// </summary>
        public void Insert(int index, T elem)
        {
            data.EnsureCapacity(data.length + 1);
            Array.Copy(data.items, index, data.items, index + 1, data.length - index);
            data.items[index] = elem;
            data.length++;
        }
        public void RemoveAt(int index) => RemoveRange(index, 1);
        public void RemoveRange(int index, int count)
        {
            Array.Copy(data.items, index + count, data.items, index, data.length - index - count);
            data.length -= count;
            Array.Clear(data.items, data.length, count);
        }
        public void Clear() { Array.Clear(data.items, 0, data.length); data.length = 0; }
        public void ResizeUninitialized(int length) => Length = length;
        public NativeArray<T> ToNativeArray(Allocator allocator)
        {
            var copy = new T[data.length];
            Array.Copy(data.items, copy, data.length);
            return new NativeArray<T>(copy, allocator);
        }
        public IEnumerator<T> GetEnumerator() { for (int i = 0; i < data.length; i++) yield return data.items[i]; }
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public struct BufferFromEntity<T> where T : struct, IBufferElementData
    {
        readonly EntityStore store;
        internal BufferFromEntity(EntityStore store) { this.store = store; }
        public bool HasComponent(Entity entity) => store.Has(entity, typeof(T));
        public DynamicBuffer<T> this[Entity entity] => new EntityManager(store).GetBuffer<T>(entity);
    }
}
