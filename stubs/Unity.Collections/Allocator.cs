// Stand-in for Unity.Collections.Allocator and NativeArrayOptions (Unity engine / Collections package).
namespace Unity.Collections
{
    public enum Allocator { Invalid = 0, None = 0, Temp = 2, TempJob = 3, Persistent = 4, AudioKernel = 5 }

    public enum NativeArrayOptions { UninitializedMemory = 0, ClearMemory = 1 }
}
