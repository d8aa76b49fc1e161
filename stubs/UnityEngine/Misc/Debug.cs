// Stand-in for UnityEngine.Debug (Unity engine): log calls written to standard output, one line each.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        static void Write(string prefix, object message)
        {
            var text = message == null ? "Null" : message.ToString();
            Console.Out.WriteLine(prefix + text);
        }

        public static void Log(object message) => Write("", message);
        /// <summary>
        /// The context object is dropped here, while Unity links the logged message to it in the
        /// Console.
        /// </summary>
        public static void Log(object message, Object context) => Write("", message);
        public static void LogFormat(string format, params object[] args) => Write("", string.Format(format, args));
        public static void LogWarning(object message) => Write("[Warning] ", message);
        public static void LogWarning(object message, Object context) => Write("[Warning] ", message);
        public static void LogError(object message) => Write("[Error] ", message);
        public static void LogError(object message, Object context) => Write("[Error] ", message);
        public static void LogException(Exception exception) => Write("[Exception] ", exception);
        public static void LogException(Exception exception, Object context) => Write("[Exception] ", exception);
    }
}
