using System;
using System.Collections.Concurrent;

namespace Core.Tools
{
    /// <summary>
    /// The process-wide container: one instance registered per service type.
    /// </summary>
    public static class RootContainer
    {
        private static readonly ConcurrentDictionary<Type, object> instances = new ConcurrentDictionary<Type, object>();

        /// <summary>
        /// Replaces an instance registered earlier for the same type.
        /// </summary>
        public static void Register<T>(T instance)
        {
            instances[typeof(T)] = instance;
        }

        public static bool IsRegistered<T>()
        {
            return instances.ContainsKey(typeof(T));
        }

        public static T Resolve<T>()
        {
            object instance;
            if (!instances.TryGetValue(typeof(T), out instance))
            {
                throw new InvalidOperationException("Nothing is registered for " + typeof(T));
            }
            return (T)instance;
        }
    }
}
