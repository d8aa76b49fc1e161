// Stand-in for Unity.Collections.LowLevel.Unsafe.NativeArrayUnsafeUtility (Unity engine): raw pointers into NativeArray and arrays over existing memory.
namespace Unity.Collections.LowLevel.Unsafe
{
    public static unsafe class NativeArrayUnsafeUtility
    {
        /// <summary>
        /// This stub makes no argument check, unlike Unity, which throws
        /// ArgumentOutOfRangeException for a negative length.
        /// </summary>
        public static NativeArray<T> ConvertExistingDataToNativeArray<T>(void* dataPointer, int length, Allocator allocator) where T : struct
        {
            var array = new NativeArray<T>();
            array.m_Buffer = dataPointer;
            array.m_Length = length;
            array.m_AllocatorLabel = allocator;
            return array;
        }

        public static void* GetUnsafePtr<T>(this NativeArray<T> nativeArray) where T : struct => nativeArray.m_Buffer;
        public static void* GetUnsafeReadOnlyPtr<T>(this NativeArray<T> nativeArray) where T : struct => nativeArray.m_Buffer;
    }
}
