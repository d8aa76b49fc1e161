// Stand-in for MoreMountains.Tools.MMStateMachine<T> (MoreMountains): current and previous state, a change callback.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MoreMountains.Tools
{
    public class MMStateMachine<T> where T : struct, IComparable, IConvertible, IFormattable
    {
        public bool TriggerEvents { get; set; }
        public GameObject Target;
        public T CurrentState { get; protected set; }
        public T PreviousState { get; protected set; }

        public delegate void OnStateChangeDelegate();
        public OnStateChangeDelegate OnStateChange;

        public MMStateMachine(GameObject target, bool triggerEvents)
        {
            Target = target;
            TriggerEvents = triggerEvents;
        }

        // A change to the state it is in already does nothing.
        public virtual void ChangeState(T newState)
        {
            if (EqualityComparer<T>.Default.Equals(newState, CurrentState)) return;
            PreviousState = CurrentState;
            CurrentState = newState;
            OnStateChange?.Invoke();
        }
    }
}
