// Stand-in for UnityEngine.Events.UnityEvent, UnityEvent<T0>, UnityAction and UnityAction<T0> (Unity engine): the listeners
// set in the scene (persistent calls: a target and a method name) then run-time listeners, called in order.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    // Listeners added or removed while the event runs take effect from its next Invoke, as in Unity.
    [Serializable]
    public abstract class UnityEventBase
    {
        [SerializeField] PersistentCallGroup m_PersistentCalls = new PersistentCallGroup();
        readonly List<Delegate> listeners = new List<Delegate>();
        protected void Add(Delegate call) { if (call != null) listeners.Add(call); }
        protected void Remove(Delegate call) => listeners.RemoveAll(d => d.Equals(call));
        protected Delegate[] Calls() => listeners.ToArray();
        public void RemoveAllListeners() => listeners.Clear();

        // The scene's calls: the target's public method of that name, with no argument or the event's one.
        protected void InvokePersistent(object[] args)
        {
            foreach (var call in m_PersistentCalls.m_Calls.ToArray())
            {
                if (call.m_Target == null || string.IsNullOrEmpty(call.m_MethodName)) continue;
                var methods = call.m_Target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public).Where(m => m.Name == call.m_MethodName).ToList();
                var method = methods.FirstOrDefault(m => m.GetParameters().Length == args.Length) ?? methods.FirstOrDefault(m => m.GetParameters().Length == 0);
                if (method == null) { Debug.LogError($"UnityEvent: {call.m_Target.GetType().Name} has no method {call.m_MethodName}"); continue; }
                method.Invoke(call.m_Target, BindingFlags.DoNotWrapExceptions, null, method.GetParameters().Length == 0 ? null : args, null);
            }
        }
    }

    [Serializable]
    public class PersistentCallGroup
    {
        public List<PersistentCall> m_Calls = new List<PersistentCall>();
    }

    [Serializable]
    public class PersistentCall
    {
        public Object m_Target;
        public string m_MethodName;
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);
        public void RemoveListener(UnityAction call) => Remove(call);
        public void Invoke() { InvokePersistent(Array.Empty<object>()); foreach (UnityAction d in Calls()) d(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);
        public void RemoveListener(UnityAction<T0> call) => Remove(call);
        public void Invoke(T0 arg0) { InvokePersistent(new object[] { arg0 }); foreach (UnityAction<T0> d in Calls()) d(arg0); }
    }
}
