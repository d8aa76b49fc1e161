// Stand-in for Unity.Collections.LowLevel.Unsafe.UnsafeUtility (Unity engine): pointer helpers over System.Runtime.CompilerServices.Unsafe.
using SysUnsafe = System.Runtime.CompilerServices.Unsafe;

namespace Unity.Collections.LowLevel.Unsafe
{
    public static unsafe class UnsafeUtility
    {
        public static ref T ArrayElementAsRef<T>(void* ptr, int index) where T : struct => ref SysUnsafe.Add(ref SysUnsafe.AsRef<T>(ptr), index);
    }
}
