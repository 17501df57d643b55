// Stand-in for the Prism library (not served by the package registry here): only the members this program calls.
using System;
using System.Collections.Generic;

namespace Prism.Events
{
    public interface IEventAggregator
    {
        TEvent GetEvent<TEvent>() where TEvent : EventBase, new();
    }

    /// <summary>
    /// Hands out one shared instance per event type.
    /// </summary>
    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, EventBase> _events = new Dictionary<Type, EventBase>();

        public TEvent GetEvent<TEvent>() where TEvent : EventBase, new()
        {
            lock (_events)
            {
                if (!_events.TryGetValue(typeof(TEvent), out var e))
                {
                    _events[typeof(TEvent)] = e = new TEvent();
                }
                return (TEvent)e;
            }
        }
    }

    /// <summary>
    /// Keeps its subscribers (strong references) and calls them on the publishing thread.
    /// </summary>
    public abstract class EventBase
    {
        private readonly List<Delegate> _subscribers = new List<Delegate>();

        protected void Add(Delegate subscriber)
        {
            if (subscriber == null)
            {
                throw new ArgumentNullException(nameof(subscriber));
            }
            lock (_subscribers)
            {
                _subscribers.Add(subscriber);
            }
        }

        protected Delegate[] Snapshot()
        {
            lock (_subscribers)
            {
                return _subscribers.ToArray();
            }
        }
    }

    public class PubSubEvent : EventBase
    {
        public void Subscribe(Action action) => Add(action);

        public void Publish()
        {
            foreach (Action action in Snapshot())
            {
                action();
            }
        }
    }

    public class PubSubEvent<TPayload> : EventBase
    {
        public void Subscribe(Action<TPayload> action) => Add(action);

        public void Publish(TPayload payload)
        {
            foreach (Action<TPayload> action in Snapshot())
            {
                action(payload);
            }
        }
    }
}
