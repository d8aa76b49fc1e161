// Stand-in for MoreMountains.Tools' event bus (MMEventManager, MMEventListener, EventRegister, MMGameEvent): events delivered at once.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MoreMountains.Tools
{
    /// <summary>
    /// Listeners are kept in one list per event struct type. TriggerEvent calls each of them
    /// synchronously, and the reset hook registered by the static constructor drops every
    /// subscription.
    /// </summary>
    public interface MMEventListenerBase { }

    public interface MMEventListener<T> : MMEventListenerBase
    {
        void OnMMEvent(T eventType);
    }

    public struct MMGameEvent
    {
        static MMGameEvent e;
        public string EventName;

        public MMGameEvent(string newName) { EventName = newName; }

        public static void Trigger(string newName)
        {
            e.EventName = newName;
            MMEventManager.TriggerEvent(e);
        }
    }

    public static class MMEventManager
    {
        static readonly Dictionary<Type, List<MMEventListenerBase>> subscribersList = new Dictionary<Type, List<MMEventListenerBase>>();

        static MMEventManager() => Host.ResetHooks.Add(subscribersList.Clear);

        public static void AddListener<MMEvent>(MMEventListener<MMEvent> listener) where MMEvent : struct
        {
            if (!subscribersList.TryGetValue(typeof(MMEvent), out var list))
                subscribersList[typeof(MMEvent)] = list = new List<MMEventListenerBase>();
            if (!list.Contains(listener)) list.Add(listener);
        }

        public static void RemoveListener<MMEvent>(MMEventListener<MMEvent> listener) where MMEvent : struct
        {
            if (subscribersList.TryGetValue(typeof(MMEvent), out var list))
            {
                list.Remove(listener);
                if (list.Count == 0) subscribersList.Remove(typeof(MMEvent));
            }
        }

        // Like MoreMountains: the listeners are called from the last added to the first.
        public static void TriggerEvent<MMEvent>(MMEvent newEvent) where MMEvent : struct
        {
            if (!subscribersList.TryGetValue(typeof(MMEvent), out var list)) return;
            for (int i = list.Count - 1; i >= 0; i--)
                if (i < list.Count) ((MMEventListener<MMEvent>)list[i]).OnMMEvent(newEvent);
        }
    }

    public static class EventRegister
    {
        public static void MMEventStartListening<EventType>(this MMEventListener<EventType> caller) where EventType : struct =>
            MMEventManager.AddListener(caller);

        public static void MMEventStopListening<EventType>(this MMEventListener<EventType> caller) where EventType : struct =>
            MMEventManager.RemoveListener(caller);
    }
}
