// Stand-in for UnityAtoms' base classes (Unity Atoms): events with and without a value, variables that raise Changed, constants; all ScriptableObjects.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UnityAtoms
{
    public abstract class BaseAtom : ScriptableObject { }

    public abstract class AtomEventBase : BaseAtom
    {
        public event Action OnEventNoValue;
        public virtual void Raise() => OnEventNoValue?.Invoke();
        public void Register(Action del) => OnEventNoValue += del;
        public void Unregister(Action del) => OnEventNoValue -= del;
    }

    public class AtomEvent<T> : AtomEventBase
    {
        event Action<T> _onEvent;

        public void Raise(T item)
        {
            base.Raise();
            _onEvent?.Invoke(item);
        }
        public void Register(Action<T> action) => _onEvent += action;
        public void Unregister(Action<T> action) => _onEvent -= action;
    }

    public abstract class AtomBaseVariable<T> : BaseAtom
    {
        [SerializeField] protected T _value;
        public virtual T Value { get => _value; set => throw new NotImplementedException(); }
    }

    public abstract class AtomConstant<T> : AtomBaseVariable<T> { }

    // Unity Atoms' AtomVariable<T, P, E1, E2, F>, reduced to the value and its Changed event.
    public abstract class AtomVariable<T, E> : AtomBaseVariable<T> where E : AtomEvent<T>
    {
        [SerializeField] T _initialValue;
        [SerializeField] E _changed;

        public override T Value { get => _value; set => SetValue(value); }
        // Made on first use when the asset names none, as Atoms' GetOrCreateEvent does.
        public E Changed
        {
            get { if (_changed == null) _changed = CreateInstance<E>(); return _changed; }
            set => _changed = value;
        }

        // The editor keeps _value and _initialValue equal on disk, so an asset may give either; play starts from it.
        void OnEnable()
        {
            bool unset = EqualityComparer<T>.Default.Equals(_initialValue, default) || _initialValue is string s && s.Length == 0;
            if (unset) _initialValue = _value;
            else _value = _initialValue;
        }

        public bool SetValue(T newValue, bool forceEvent = false)
        {
            if (!forceEvent && EqualityComparer<T>.Default.Equals(_value, newValue)) return false;
            _value = newValue;
            _changed?.Raise(_value);
            return true;
        }
    }
}

namespace UnityAtoms.BaseAtoms
{
    [Serializable]
    public struct Void : IEquatable<Void>
    {
        public bool Equals(Void other) => true;
        public override bool Equals(object obj) => obj is Void;
        public override int GetHashCode() => 0;
    }

    public sealed class VoidEvent : AtomEvent<Void>
    {
        public override void Raise() => Raise(new Void());
    }
    public sealed class BoolEvent : AtomEvent<bool> { }
    public sealed class IntEvent : AtomEvent<int> { }
    public sealed class FloatEvent : AtomEvent<float> { }
    public sealed class StringEvent : AtomEvent<string> { }

    public sealed class BoolVariable : AtomVariable<bool, BoolEvent> { }
    public sealed class IntVariable : AtomVariable<int, IntEvent> { }
    public sealed class FloatVariable : AtomVariable<float, FloatEvent> { }
    public sealed class StringVariable : AtomVariable<string, StringEvent> { }

    public sealed class FloatConstant : AtomConstant<float> { }
}
