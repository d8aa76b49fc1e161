// Stand-in for Unity's coroutine scheduler and yield instructions (Unity engine): stepped by Host.Frame.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float until = -1f;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }
        public override bool keepWaiting
        {
            get
            {
                if (until < 0f) until = Time.realtimeSinceStartup + waitTime;
                if (Time.realtimeSinceStartup < until) return true;
                until = -1f;
                return false;
            }
        }
        public override void Reset() => until = -1f;
    }
    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => !predicate();
    }
    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => predicate();
    }

    // Every operation of the host finishes at once.
    public class AsyncOperation : YieldInstruction
    {
        /// <summary>
        /// Both are fixed at true and 1 from the start, so any wait on isDone or progress ends at
        /// once; in Unity they change while the work runs.
        /// </summary>
        public bool isDone => true;
        public float progress => 1f;
        // A handler added to a finished operation is called at once, as Unity does.
        public event Action<AsyncOperation> completed { add => value?.Invoke(this); remove { } }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal string methodName;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object waitingOn;
        internal float resumeAt;
        internal int steppedFrame;
        internal bool done;
    }

    internal static class Coroutines
    {
        static readonly List<Coroutine> running = new List<Coroutine>();

        public static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName = null)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!owner.gameObject.activeInHierarchy || !owner.gameObject.inScene)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{owner.name}' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = owner, routine = routine, methodName = methodName };
            c.stack.Push(routine);
            running.Add(c);
            Step(c);
            return c;
        }

        // Runs the coroutine until it yields something to wait for, or ends.
        static void Step(Coroutine c)
        {
            while (!c.done)
            {
                if (c.stack.Count == 0)
                {
                    Finish(c);
                    foreach (var waiter in running.ToArray())   // a coroutine waiting for this one goes on at once
                        if (waiter.waitingOn == c) { waiter.waitingOn = null; Step(waiter); }
                    return;
                }
                var top = c.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Messages.Log(e, c.owner); Finish(c); return; }
                if (c.done) return;   // it stopped itself (StopCoroutine from inside)
                if (!more) { c.stack.Pop(); continue; }
                var y = top.Current;
                if (y is IEnumerator nested) { c.stack.Push(nested); continue; }
                if (y is Coroutine other && (other.done || other == c)) continue;
                c.waitingOn = y;
                c.steppedFrame = Time.frameCount;
                if (y is WaitForSeconds w) c.resumeAt = Time.time + w.seconds;
                return;
            }
        }

        static void Finish(Coroutine c)
        {
            c.done = true;
            c.stack.Clear();
            c.waitingOn = null;
            running.Remove(c);
        }

        static bool Ready(Coroutine c, bool endOfFrame)
        {
            if (c.waitingOn is WaitForEndOfFrame) return endOfFrame;
            if (endOfFrame) return false;
            switch (c.waitingOn)
            {
                case Coroutine other: return other.done;
                case WaitForSeconds _: return Time.frameCount > c.steppedFrame && Time.time >= c.resumeAt;
                case AsyncOperation op: return op.isDone && Time.frameCount > c.steppedFrame;
                default: return Time.frameCount > c.steppedFrame;
            }
        }

        public static void Run(bool endOfFrame)
        {
            foreach (var c in running.ToArray())
            {
                if (c.done) continue;
                if (c.owner.destroyed || !c.owner.go.activeInHierarchy) { Finish(c); continue; }
                if (!Ready(c, endOfFrame)) continue;
                c.waitingOn = null;
                Step(c);
            }
        }

        public static void Stop(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (var c in running.ToArray()) if (c.owner == owner && c.routine == routine) Finish(c);
        }
        public static void Stop(MonoBehaviour owner, Coroutine routine)
        {
            if (routine != null && routine.owner == owner) Finish(routine);
        }
        public static void Stop(MonoBehaviour owner, string methodName)
        {
            foreach (var c in running.ToArray()) if (c.owner == owner && c.methodName == methodName) Finish(c);
        }
        public static void StopAll(MonoBehaviour owner, bool _ = false)
        {
            foreach (var c in running.ToArray()) if (c.owner == owner) Finish(c);
        }
        public static void Clear()
        {
            foreach (var c in running.ToArray()) Finish(c);
        }
    }

    internal static class Invokes
    {
        sealed class Entry { public MonoBehaviour owner; public string method; public float due, repeat; }
        static readonly List<Entry> entries = new List<Entry>();

        public static void Add(MonoBehaviour owner, string method, float time, float repeat)
        {
            if (repeat == 0f || (repeat > 0f && repeat <= 0.00001f))
            { Debug.LogError("Invoke repeat rate has to be larger than 0.00001F"); return; }
            entries.Add(new Entry { owner = owner, method = method, due = Time.time + time, repeat = repeat });
        }
        public static void Cancel(MonoBehaviour owner, string method) => entries.RemoveAll(e => e.owner == (object)owner && (method == null || e.method == method));
        public static bool IsInvoking(MonoBehaviour owner, string method) => entries.Exists(e => e.owner == (object)owner && (method == null || e.method == method));
        public static void Clear() => entries.Clear();

        public static void Run()
        {
            foreach (var e in entries.ToArray())
            {
                if (!entries.Contains(e) || e.due > Time.time) continue;
                if (e.owner.destroyed) { entries.Remove(e); continue; }
                if (e.repeat > 0f) e.due += e.repeat; else entries.Remove(e);
                var m = Messages.FindMethod(e.owner.GetType(), e.method);
                if (m == null) { Debug.LogError($"Trying to Invoke method: {e.owner.GetType().Name}.{e.method} couldn't be called."); continue; }
                try { m.Invoke(e.owner, System.Reflection.BindingFlags.DoNotWrapExceptions, null, null, null); }
                catch (Exception ex) { Messages.Log(ex, e.owner); }
            }
        }
    }
}
