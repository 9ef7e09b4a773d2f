using System;
using System.Collections.Concurrent;

namespace Core.Tools
{
    /// <summary>
    /// Makes each event type's object on first request and keeps it.
    /// </summary>
    public class EventAggregator : IEventAggregator
    {
        private readonly ConcurrentDictionary<Type, Lazy<object>> events = new ConcurrentDictionary<Type, Lazy<object>>();

        public TEvent GetEvent<TEvent>() where TEvent : new()
        {
            return (TEvent)events.GetOrAdd(typeof(TEvent), t => new Lazy<object>(() => new TEvent())).Value;
        }
    }
}
