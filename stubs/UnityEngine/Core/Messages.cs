// Stand-in for Unity's message dispatch (Unity engine): finds Awake, Update ... by name on a script's class and calls them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Messages
    {
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
        static readonly Dictionary<Type, int> orders = new Dictionary<Type, int>();

        // The most derived method of that name and parameter count, private or public, in the class or a base class.
        public static MethodInfo FindMethod(Type type, string name, int parameters = 0)
        {
            var key = (type, name, parameters);
            if (methods.TryGetValue(key, out var m)) return m;
            for (var t = type; t != null && m == null; t = t.BaseType)
                foreach (var candidate in t.GetMethods(Flags))
                    if (candidate.Name == name && candidate.GetParameters().Length == parameters && !candidate.IsGenericMethodDefinition)
                    { m = candidate; break; }
            return methods[key] = m;
        }

        public static int Order(Type type)
        {
            if (orders.TryGetValue(type, out var o)) return o;
            var a = type.GetCustomAttribute<DefaultExecutionOrder>(true);
            return orders[type] = a?.order ?? 0;
        }

        // Calls the message if the object's class has it; an exception is logged and swallowed, as Unity does.
        public static object Send(object target, string name)
        {
            var m = FindMethod(target.GetType(), name);
            if (m == null) return null;
            try { return m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, null, null); }
            catch (Exception e) { Log(e, target as Object); }
            return null;
        }

        // A message with one argument (OnTriggerEnter(Collider) ...).
        public static void Send(object target, string name, object arg)
        {
            var m = FindMethod(target.GetType(), name, 1);
            if (m == null) return;
            try { m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, new[] { arg }, null); }
            catch (Exception e) { Log(e, target as Object); }
        }

        public static void Log(Exception e, Object context = null)
        {
            if (e is TargetInvocationException t && t.InnerException != null) e = t.InnerException;
            Debug.LogException(e, context);
        }

        public static void Start(MonoBehaviour b)
        {
            if (Send(b, "Start") is IEnumerator routine && !b.destroyed) Coroutines.Start(b, routine);
        }

        // A ScriptableObject made or loaded: Awake then OnEnable.
        public static void WakeAsset(ScriptableObject so)
        {
            Send(so, "Awake");
            if (!so.destroyed) Send(so, "OnEnable");
        }
    }
}
