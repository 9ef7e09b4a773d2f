/*
 * Keeps the subscriber list copy-on-write: Subscribe and Unsubscribe build a new list under the
 * lock and swap it in, while Publish walks the list it read without locking. A handler added or
 * removed during a publish therefore takes effect only from the next one.
 */
using System;
using System.Collections.Generic;

namespace Core.Tools
{
    /// <summary>
    /// An event with one argument whose subscribers run in priority order, the highest first;
    /// subscribers of equal priority run in the order they subscribed.
    /// </summary>
    public abstract class PrioritizedSingleArgBaseEvent<TArgs>
    {
        private readonly object syncRoot = new object();
        private List<KeyValuePair<int, Action<TArgs>>> subscribers = new List<KeyValuePair<int, Action<TArgs>>>();

        public void Subscribe(Action<TArgs> handler, int priority)
        {
            lock (syncRoot)
            {
                var copy = new List<KeyValuePair<int, Action<TArgs>>>(subscribers);
                // The new entry goes before the first lower priority. With priorities 5, 3, 3, a
                // new 3 finds none lower and goes last, at index 3.
                int index = copy.FindIndex(s => s.Key < priority);
                copy.Insert(index < 0 ? copy.Count : index, new KeyValuePair<int, Action<TArgs>>(priority, handler));
                subscribers = copy;
            }
        }

        public void Unsubscribe(Action<TArgs> handler)
        {
            lock (syncRoot)
            {
                var copy = new List<KeyValuePair<int, Action<TArgs>>>(subscribers);
                // Removes every entry for the handler, whatever its priority.
                copy.RemoveAll(s => s.Value == handler);
                subscribers = copy;
            }
        }

        public void Publish(TArgs args)
        {
            foreach (KeyValuePair<int, Action<TArgs>> subscriber in subscribers)
            {
                subscriber.Value(args);
            }
        }
    }
}
