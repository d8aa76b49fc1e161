// Stand-in for UnityEngine.Profiling.Profiler and MemoryProfiler (Unity engine): no profiler here; sizes are 0 and snapshots are not taken.
using System;

namespace UnityEngine.Profiling
{
    public static class Profiler
    {
        public static long GetRuntimeMemorySizeLong(Object o) => 0;
    }
}

namespace UnityEngine.Profiling.Memory.Experimental
{
    [Flags]
    public enum CaptureFlags : uint { ManagedObjects = 1, NativeObjects = 2, NativeAllocations = 4, NativeAllocationSites = 8, NativeStackTraces = 16 }

    public static class MemoryProfiler
    {
        // Reports at once that no snapshot was written.
        public static void TakeSnapshot(string path, Action<string, bool> finishCallback, CaptureFlags captureFlags = CaptureFlags.ManagedObjects | CaptureFlags.NativeObjects)
            => finishCallback?.Invoke(path, false);
    }
}
