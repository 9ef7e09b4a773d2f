/*
 * Builds REST clients for service interfaces by generating a Castle DynamicProxy interface proxy
 * with no target, so every interface call goes to a RestClientCallInterceptor. The two shorter
 * overloads only fill in RestServiceClientCreatorParams, one of them setting the call observer.
 * All instances share one static ProxyGenerator.
 */
using Castle.DynamicProxy;
using Core.Networking.Rest.Internal.Implementation;
using Core.Types;

namespace Core.Networking.Rest
{
    public class RestServiceClientCreator
    {
        #region Variables

        private static readonly ProxyGenerator ProxyGenerator = new ProxyGenerator();

        #endregion

        [NotNull]
        public T Create<T>([NotNull] string serviceUri) where T : class
        {
            return Create<T>(serviceUri, new RestServiceClientCreatorParams());
        }

        [NotNull]
        public T Create<T>([NotNull] string serviceUri, [NotNull] IClientCallObserver clientCallObserver) where T : class
        {
            RestServiceClientCreatorParams param = new RestServiceClientCreatorParams { ClientCallObserver = clientCallObserver };
            return Create<T>(serviceUri, param);
        }

        [NotNull]
        public T Create<T>([NotNull] string serviceUri, [NotNull] RestServiceClientCreatorParams parameters) where T : class
        {
            // Each proxy gets its own interceptor, method repository and request producer.
            return ProxyGenerator.CreateInterfaceProxyWithoutTarget<T>(new RestClientCallInterceptor(typeof(T), serviceUri, new ClientCallMethodRepository(), new DefaultClientHttpWebRequestProducer(), parameters));
        }
    }
}
