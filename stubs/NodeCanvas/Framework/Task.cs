// Stand-in for NodeCanvas.Framework's Task, ActionTask(<T>), ConditionTask(<T>) and Status (NodeCanvas package): the steps a behaviour tree runs.
using System;
using System.Reflection;
using UnityEngine;

namespace NodeCanvas.Framework
{
    public enum Status { Failure = 0, Success = 1, Running = 2, Resting = 3, Error = 4, Optional = 5 }

    public abstract class Task
    {
        [NonSerialized] Component _agent, _owner;
        [NonSerialized] IBlackboard _blackboard;
        [NonSerialized] bool _bound, _initialized;
        [NonSerialized] string _initError;

        public Component agent => _agent;
        public IBlackboard blackboard => _blackboard;
        public string name => GetType().Name;
        // The component type the task works on: the owner itself, or the owner's component of that type (ActionTask<T>).
        public virtual Type agentType => typeof(Component);

        // Called once, at the first run with an agent; a non-null result is an error and the task then fails.
        protected virtual string OnInit() => null;

        // Binds the task's BBParameter fields to the blackboard (making the null ones), finds its agent, runs OnInit once.
        internal bool Set(Component owner, IBlackboard bb)
        {
            if (!_bound || !ReferenceEquals(bb, _blackboard))
            {
                _bound = true;
                _blackboard = bb;
                for (var t = GetType(); t != null && t != typeof(Task); t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (!typeof(BBParameter).IsAssignableFrom(f.FieldType) || f.FieldType.IsAbstract) continue;
                        var p = (BBParameter)f.GetValue(this);
                        if (p == null) f.SetValue(this, p = (BBParameter)Activator.CreateInstance(f.FieldType));
                        p.bb = bb;
                    }
            }
            if (!_initialized || !ReferenceEquals(owner, _owner))
            {
                _owner = owner;
                _initialized = true;
                var type = agentType;
                _agent = owner == null ? null : type.IsInstanceOfType(owner) ? owner : owner.GetComponent(type);
                if (_agent == null) _initError = $"{name}: the agent has no {type.Name}";
                else _initError = OnInit();
                if (_initError != null) Debug.LogError($"{name}: {_initError}");
            }
            return _initError == null;
        }
    }

    public abstract class ActionTask : Task
    {
        [NonSerialized] Status _status = Status.Resting;
        [NonSerialized] bool _paused;
        [NonSerialized] float _timeStarted;

        public bool isRunning => _status == Status.Running;
        public bool isPaused => _paused;
        public float elapsedTime => isRunning ? Time.time - _timeStarted : 0f;

        // One tick: OnExecute when it starts, then OnUpdate in this and every later tick while it runs.
        public Status Execute(Component agent, IBlackboard blackboard)
        {
            _paused = false;
            if (!isRunning)
            {
                if (!Set(agent, blackboard)) return _status = Status.Failure;
                _status = Status.Running;
                _timeStarted = Time.time;
                OnExecute();
            }
            if (isRunning) OnUpdate();
            return _status;
        }

        public void EndAction() => EndAction(true);
        public void EndAction(bool success) => EndAction((bool?)success);
        // null interrupts: OnStop(true) and the action rests.
        public void EndAction(bool? success)
        {
            if (!isRunning) return;
            _paused = false;
            _status = success == null ? Status.Resting : success.Value ? Status.Success : Status.Failure;
            OnStop(success == null);
        }

        public void Pause()
        {
            if (!isRunning || _paused) return;
            _paused = true;
            OnPause();
        }

        protected virtual void OnExecute() { }
        protected virtual void OnUpdate() { }
        protected virtual void OnStop() { }
        protected virtual void OnStop(bool interrupted) => OnStop();
        protected virtual void OnPause() { }
    }

    public abstract class ActionTask<T> : ActionTask where T : class
    {
        public override Type agentType => typeof(T);
        public new T agent => base.agent as T;
    }

    public abstract class ConditionTask : Task
    {
        public bool invert;

        public bool CheckOnce(Component agent, IBlackboard blackboard)
        {
            if (!Set(agent, blackboard)) return false;
            return OnCheck() != invert;
        }

        protected virtual bool OnCheck() => true;
    }

    public abstract class ConditionTask<T> : ConditionTask where T : class
    {
        public override Type agentType => typeof(T);
        public new T agent => base.agent as T;
    }
}
