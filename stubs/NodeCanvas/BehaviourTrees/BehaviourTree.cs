// Stand-in for NodeCanvas.BehaviourTrees (NodeCanvas package): BehaviourTree, its owner and the nodes the game's trees use
// (Sequencer, Selector, ActionNode, ConditionNode).
using System.Collections.Generic;
using NodeCanvas.Framework;
using UnityEngine;

namespace NodeCanvas.BehaviourTrees
{
    // Ticks primeNode once per update; when the root finishes, the tree starts over (repeat) or stops.
    public class BehaviourTree : Graph
    {
        public bool repeat = true;
        [System.NonSerialized] Status _rootStatus = Status.Resting;
        public Status rootStatus => _rootStatus;

        protected override void OnGraphUpdate()
        {
            if (primeNode == null) { Stop(false); return; }
            var status = _rootStatus = primeNode.Execute(agent, blackboard);
            if (status == Status.Running) return;
            if (repeat) primeNode.Reset();
            else Stop(status != Status.Failure);
        }
    }

    public class BehaviourTreeOwner : GraphOwner<BehaviourTree>
    {
        // One tick by hand (starting the tree if needed); the root's status after it.
        public Status Tick()
        {
            if (behaviour == null) return Status.Optional;
            if (!isRunning) StartBehaviour();
            UpdateBehaviour();
            return instance is BehaviourTree bt ? bt.rootStatus : Status.Resting;
        }
    }

    public abstract class BTNode : Node { }

    public abstract class BTComposite : BTNode
    {
        public List<BTNode> children = new List<BTNode>();

        protected override void OnReset() { foreach (var c in children) c?.Reset(); }
        public override void OnGraphPaused() { foreach (var c in children) c?.OnGraphPaused(); }
    }

    // Runs its children in order until one fails (Failure) or all succeed (Success); resumes a running child next tick.
    public class Sequencer : BTComposite
    {
        [System.NonSerialized] int lastRunning;

        protected override Status OnExecute(Component agent, IBlackboard blackboard)
        {
            for (var i = lastRunning; i < children.Count; i++)
            {
                var s = children[i].Execute(agent, blackboard);
                if (s == Status.Running) { lastRunning = i; return s; }
                if (s == Status.Failure) { lastRunning = 0; return s; }
            }
            lastRunning = 0;
            return Status.Success;
        }

        protected override void OnReset() { lastRunning = 0; base.OnReset(); }
    }

    // Runs its children in order until one succeeds (Success) or all fail (Failure); resumes a running child next tick.
    public class Selector : BTComposite
    {
        [System.NonSerialized] int lastRunning;

        protected override Status OnExecute(Component agent, IBlackboard blackboard)
        {
            for (var i = lastRunning; i < children.Count; i++)
            {
                var s = children[i].Execute(agent, blackboard);
                if (s == Status.Running) { lastRunning = i; return s; }
                if (s == Status.Success) { lastRunning = 0; return s; }
            }
            lastRunning = 0;
            return Status.Failure;
        }

        protected override void OnReset() { lastRunning = 0; base.OnReset(); }
    }

    public class ActionNode : BTNode
    {
        public ActionTask action;

        protected override Status OnExecute(Component agent, IBlackboard blackboard)
            => action == null ? Status.Optional : action.Execute(agent, blackboard);

        protected override void OnReset() { if (action != null && action.isRunning) action.EndAction(null); }
        public override void OnGraphPaused() => action?.Pause();
    }

    public class ConditionNode : BTNode
    {
        public ConditionTask condition;

        protected override Status OnExecute(Component agent, IBlackboard blackboard)
            => condition == null ? Status.Optional : condition.CheckOnce(agent, blackboard) ? Status.Success : Status.Failure;
    }
}
