// Stand-in for UnityEngine.SystemInfo (Unity engine): plain strings from the machine.
using System;

namespace UnityEngine
{
    public static class SystemInfo
    {
        public static string deviceName => Environment.MachineName;
    }
}
