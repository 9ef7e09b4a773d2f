/*
 * Contract for registering REST service classes, each supplied as a factory delegate that returns
 * T.
 */
using System;
using Core.Networking.Servers.Entities;
using Core.Types;

namespace Core.Networking.Rest
{
    public interface IRestServiceRepository
    {
        void RegisterService<T>([NotNull] Func<T> serviceCreator) where T : class;
        /// <summary>
        /// The observer may be null, so registering without one is allowed.
        /// </summary>
        void RegisterService<T>([NotNull] Func<T> serviceCreator, [CanBeNull] IServerCallObserver observer) where T : class;
    }
}
