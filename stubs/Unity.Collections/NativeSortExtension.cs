// Stand-in for Unity.Collections.NativeSortExtension (Collections package): in-place sort of a NativeList with a comparer.
using System.Collections.Generic;

namespace Unity.Collections
{
    public static class NativeSortExtension
    {
        public static void Sort<T, U>(this NativeList<T> list, U comp) where T : unmanaged where U : IComparer<T>
        {
            var items = list.ToArray();
            System.Array.Sort(items, comp);
            for (int i = 0; i < items.Length; i++) list[i] = items[i];
        }
    }
}
