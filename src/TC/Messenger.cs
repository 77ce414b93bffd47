/*
 * A static table from event name to delegate. Listeners are combined into one multicast delegate
 * per name and removed with Delegate.Remove, and the entry is dropped when its last listener goes.
 * Broadcast casts the stored delegate to the callback type matching its argument and invokes it.
 * An event with no listeners is skipped.
 */
using System;
using System.Collections.Generic;

namespace TC
{
    public delegate void Callback();
    public delegate void Callback<T>(T arg);

    /// <summary>
    /// Event bus keyed by event name. A listener must take the same argument types as the
    /// broadcasts of its event.
    /// </summary>
    public static class Messenger
    {
        private static readonly Dictionary<string, Delegate> _events = new Dictionary<string, Delegate>();

        private static void Add(string eventType, Delegate handler)
        {
            Delegate current;
            _events.TryGetValue(eventType, out current);
            // Delegate.Combine with a null current returns the handler itself, so the first
            // listener needs no special case. Combining delegates of different types throws
            // ArgumentException.
            _events[eventType] = Delegate.Combine(current, handler);
        }

        private static void Remove(string eventType, Delegate handler)
        {
            Delegate current;
            if (_events.TryGetValue(eventType, out current))
            {
                // Delegate.Remove takes out only the last matching occurrence, so a handler added
                // twice stays registered once.
                current = Delegate.Remove(current, handler);
                if (current == null)
                {
                    _events.Remove(eventType);
                }
                else
                {
                    _events[eventType] = current;
                }
            }
        }

        public static void AddListener(string eventType, Callback handler)
        {
            Add(eventType, handler);
        }

        public static void AddListener<T>(string eventType, Callback<T> handler)
        {
            Add(eventType, handler);
        }

        public static void RemoveListener(string eventType, Callback handler)
        {
            Remove(eventType, handler);
        }

        public static void RemoveListener<T>(string eventType, Callback<T> handler)
        {
            Remove(eventType, handler);
        }

        public static void Broadcast(string eventType)
        {
            Delegate handler;
            if (_events.TryGetValue(eventType, out handler))
            {
                ((Callback)handler)();
            }
        }

        /// <summary>
        /// If the listeners were registered with a different argument type, the cast throws
        /// InvalidCastException.
        /// </summary>
        public static void Broadcast<T>(string eventType, T arg)
        {
            Delegate handler;
            if (_events.TryGetValue(eventType, out handler))
            {
                ((Callback<T>)handler)(arg);
            }
        }
    }
}
