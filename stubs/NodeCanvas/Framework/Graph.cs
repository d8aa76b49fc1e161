// Stand-in for NodeCanvas.Framework's Graph, Node and GraphOwner (NodeCanvas package): a graph asset run by an owner component, ticked in its Update.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace NodeCanvas.Framework
{
    public abstract class Graph : ScriptableObject
    {
        public Node primeNode;

        [NonSerialized] Component _agent;
        [NonSerialized] IBlackboard _blackboard;
        [NonSerialized] bool _running, _paused;

        public Component agent => _agent;
        public IBlackboard blackboard => _blackboard;
        public bool isRunning => _running;
        public bool isPaused => _paused;

        public void StartGraph(Component agent, IBlackboard blackboard)
        {
            if (_running) { _paused = false; return; }
            _agent = agent;
            _blackboard = blackboard;
            _running = true;
            _paused = false;
            OnGraphStarted();
        }

        public void Stop(bool success = true)
        {
            if (!_running) return;
            _running = _paused = false;
            primeNode?.Reset();
            OnGraphStoped();
        }

        public void Pause()
        {
            if (!_running || _paused) return;
            _paused = true;
            primeNode?.OnGraphPaused();
        }

        public void UpdateGraph()
        {
            if (_running && !_paused) OnGraphUpdate();
        }

        protected virtual void OnGraphStarted() { }
        protected virtual void OnGraphUpdate() { }
        protected virtual void OnGraphStoped() { }

        // A fresh copy for one owner: nodes, tasks and parameters copied, so their run-time state is the owner's own.
        internal Graph CloneForOwner()
        {
            // The copy is made with CreateInstance and filled field by field through reflection,
            // whereas NodeCanvas copies a graph through its own serialization. Fields marked
            // NonSerialized keep the new instance's defaults, so the copy starts stopped, with no
            // agent or blackboard.
            var copy = (Graph)CreateInstance(GetType());
            copy.name = name;
            foreach (var f in Fields(GetType()))
                if (!f.IsDefined(typeof(NonSerializedAttribute), false)) f.SetValue(copy, DeepCopy(f.GetValue(this)));
            return copy;
        }

        static IEnumerable<FieldInfo> Fields(Type type)
        {
            for (var t = type; t != null && t != typeof(ScriptableObject) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    yield return f;
        }

        static object DeepCopy(object value)
        {
            switch (value)
            {
                case Node _:
                case Task _:
                case BBParameter _:
                    var copy = MemberwiseCopy(value);
                    foreach (var f in Fields(value.GetType()))
                        if (!f.IsDefined(typeof(NonSerializedAttribute), false)) f.SetValue(copy, DeepCopy(f.GetValue(value)));
                    return copy;
                // A list is copied item by item only when it is generic and its first item is a
                // Node or a Task. Empty lists, arrays and every other value, Unity objects
                // included, are shared with the asset.
                case IList list when value.GetType().IsGenericType && list.Count > 0 && (list[0] is Node || list[0] is Task):
                    var l = (IList)Activator.CreateInstance(value.GetType());
                    foreach (var e in list) l.Add(DeepCopy(e));
                    return l;
                default:
                    return value;
            }
        }

        static readonly MethodInfo memberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
        static object MemberwiseCopy(object o) => memberwiseClone.Invoke(o, null);
    }

    public abstract class Node
    {
        [NonSerialized] Status _status = Status.Resting;
        public Status status { get => _status; protected set => _status = value; }

        public Status Execute(Component agent, IBlackboard blackboard) => _status = OnExecute(agent, blackboard);

        // Back to Resting; a running action is interrupted.
        public void Reset()
        {
            if (_status == Status.Resting) return;
            _status = Status.Resting;
            OnReset();
        }

        protected virtual Status OnExecute(Component agent, IBlackboard blackboard) => status;
        protected virtual void OnReset() { }
        public virtual void OnGraphPaused() { }
    }

    public abstract class GraphOwner : MonoBehaviour
    {
        public enum EnableAction { EnableBehaviour, DoNothing }
        public enum DisableAction { DisableBehaviour, PauseBehaviour, DoNothing }
        // Manual: only the owner's script ticks the graph (BehaviourTreeOwner.Tick), not the owner's Update.
        public enum UpdateMode { NormalUpdate, Manual }

        public EnableAction enableAction = EnableAction.EnableBehaviour;
        public DisableAction disableAction = DisableAction.DisableBehaviour;
        public UpdateMode updateMode = UpdateMode.NormalUpdate;
        [SerializeField] Blackboard _blackboard;
        [NonSerialized] Graph _instance;

        public abstract Graph graph { get; set; }
        public IBlackboard blackboard
        {
            get { if (_blackboard == null) _blackboard = GetComponent<Blackboard>(); return _blackboard; }
            set => _blackboard = value as Blackboard;
        }
        public bool isRunning => _instance != null && _instance.isRunning;
        public bool isPaused => _instance != null && _instance.isPaused;
        protected Graph instance => _instance;

        // Starts (or resumes) the graph on a copy of the asset; it ticks from the next Update.
        public void StartBehaviour()
        {
            if (graph == null) { Debug.LogWarning($"{name}: StartBehaviour with no graph assigned"); return; }
            if (_instance == null) _instance = graph.CloneForOwner();
            _instance.StartGraph(this, blackboard);
        }

        public void StopBehaviour(bool success = true) => _instance?.Stop(success);
        public void PauseBehaviour() => _instance?.Pause();
        public void UpdateBehaviour() => _instance?.UpdateGraph();

        protected void DropInstance() { StopBehaviour(); _instance = null; }

        protected void OnEnable()
        {
            if (enableAction == EnableAction.EnableBehaviour && graph != null) StartBehaviour();
        }

        protected void OnDisable()
        {
            if (disableAction == DisableAction.DisableBehaviour) StopBehaviour();
            else if (disableAction == DisableAction.PauseBehaviour) PauseBehaviour();
        }

        protected void Update()
        {
            if (isRunning && !isPaused && updateMode != UpdateMode.Manual) UpdateBehaviour();
        }

        protected void OnDestroy() => StopBehaviour();
    }

    public abstract class GraphOwner<T> : GraphOwner where T : Graph
    {
        [SerializeField] T _graph;

        public sealed override Graph graph { get => _graph; set { if (_graph != value) DropInstance(); _graph = (T)value; } }
        public T behaviour { get => _graph; set => graph = value; }
    }
}
