/*
 * Routes REST calls to registered services. RegisterService reads the interface type T and fills a
 * new service description with one executor per verb-marked method, then stores it under the
 * [RestService] name. Each Handle* entry point passes its verb to Handle. Handle looks up the
 * service, asks it for the first executor that matches both verb and call path, and lets that
 * executor write the response.
 */
using System;
using System.Collections.Concurrent;
using Core.Networking.Rest.Internal;
using Core.Networking.Rest.Internal.Entities;
using Core.Networking.Rest.Internal.Helpers;
using Core.Networking.Rest.Internal.Implementation;
using Core.Networking.Servers.Entities;

namespace Core.Networking.Rest
{
    /// <summary>
    /// The services a REST server answers for, found by the name in their [RestService] attribute.
    /// A call names the service in the first segment of its method name; the rest selects the
    /// method by verb and path. No such service or method leaves the call unhandled (false).
    /// </summary>
    public class RestServiceRepository : IRestServiceRepository, IRestServiceRequestHandler
    {
        /// <summary>
        /// One serializer instance is shared by the executors of every registered service.
        /// </summary>
        private readonly IBodySerializer _bodySerializer = new DefaultBodySerializer();
        /// <summary>
        /// A concurrent dictionary, so lookups on handling threads can overlap the registration of
        /// other services.
        /// </summary>
        private readonly ConcurrentDictionary<string, ServiceMethodsServiceDesc> _services = new ConcurrentDictionary<string, ServiceMethodsServiceDesc>();

        public void RegisterService<T>(Func<T> serviceCreator) where T : class
        {
            RegisterService(serviceCreator, null);
        }

        /// <summary>
        /// The class constraint lets Func&lt;T&gt; pass as Func&lt;object&gt; through delegate
        /// covariance. The executor calls the creator on every call, so the creator decides whether
        /// calls share one service object.
        /// </summary>
        public void RegisterService<T>(Func<T> serviceCreator, IServerCallObserver observer) where T : class
        {
            var serviceDesc = new ServiceMethodsServiceDesc(serviceCreator, observer);
            Type serviceType = typeof(T);
            // The callbacks fill serviceDesc before it is stored, so a service becomes visible
            // only with all its methods in place. A type without [RestService] throws here, and
            // nothing is stored.
            RestServiceAttribute serviceAttribute = RestServiceInterfaceAnalyzer.AnalyzeService(serviceType,
                (m, sa, a) => Add(serviceDesc, serviceType, m, sa, a, MethodCallInfo.HttpMethodType.Get),
                (m, sa, a) => Add(serviceDesc, serviceType, m, sa, a, MethodCallInfo.HttpMethodType.Post),
                (m, sa, a) => Add(serviceDesc, serviceType, m, sa, a, MethodCallInfo.HttpMethodType.Put),
                (m, sa, a) => Add(serviceDesc, serviceType, m, sa, a, MethodCallInfo.HttpMethodType.Delete),
                (m, sa, a) => Add(serviceDesc, serviceType, m, sa, a, MethodCallInfo.HttpMethodType.Patch));
            serviceDesc.Name = serviceAttribute.Name;
            // Indexer assignment: registering another service under the same name replaces the
            // earlier one without an error.
            _services[serviceAttribute.Name] = serviceDesc;
        }

        bool IRestServiceRequestHandler.HandleGet(ServiceCallData serviceCallData, IHttpServerResponseProducer responseProducer, ref HttpServerResponse httpResponse)
        {
            return Handle(MethodCallInfo.HttpMethodType.Get, serviceCallData, responseProducer, ref httpResponse);
        }

        bool IRestServiceRequestHandler.HandlePost(ServiceCallData serviceCallData, IHttpServerResponseProducer responseProducer, ref HttpServerResponse httpResponse)
        {
            return Handle(MethodCallInfo.HttpMethodType.Post, serviceCallData, responseProducer, ref httpResponse);
        }

        bool IRestServiceRequestHandler.HandlePut(ServiceCallData serviceCallData, IHttpServerResponseProducer responseProducer, ref HttpServerResponse httpResponse)
        {
            return Handle(MethodCallInfo.HttpMethodType.Put, serviceCallData, responseProducer, ref httpResponse);
        }

        bool IRestServiceRequestHandler.HandleDelete(ServiceCallData serviceCallData, IHttpServerResponseProducer responseProducer, ref HttpServerResponse httpResponse)
        {
            return Handle(MethodCallInfo.HttpMethodType.Delete, serviceCallData, responseProducer, ref httpResponse);
        }

        bool IRestServiceRequestHandler.HandlePatch(ServiceCallData serviceCallData, IHttpServerResponseProducer responseProducer, ref HttpServerResponse httpResponse)
        {
            return Handle(MethodCallInfo.HttpMethodType.Patch, serviceCallData, responseProducer, ref httpResponse);
        }

        private void Add(ServiceMethodsServiceDesc serviceDesc, Type serviceType, System.Reflection.MethodInfo method,
                         RestServiceAttribute serviceAttribute, BaseRestMethodAttribute methodAttribute, MethodCallInfo.HttpMethodType methodType)
        {
            // Executors are kept per verb in the order the methods were reported. When two paths
            // of one verb both match, the earlier one wins.
            serviceDesc.Add(RestServiceInterfaceAnalyzer.AnalyzeMethodAndBuildMethodCallInfo(methodType, serviceAttribute, serviceType, method, methodAttribute), _bodySerializer);
        }

        private bool Handle(MethodCallInfo.HttpMethodType methodType, ServiceCallData serviceCallData, IHttpServerResponseProducer responseProducer, ref HttpServerResponse httpResponse)
        {
            ServiceMethodsServiceDesc serviceDesc;
            // Example: the method name "orders/items/42?x=1" gives ServiceName "orders" and
            // CallPath "items/42?x=1". An unknown service returns false and leaves httpResponse
            // untouched.
            if (!_services.TryGetValue(serviceCallData.ServiceName, out serviceDesc))
            {
                return false;
            }
            IServiceExecutor executor = serviceDesc.Find(methodType, serviceCallData.CallPath);
            if (executor == null)
            {
                return false;
            }
            // Execute turns service failures into responses itself, so once an executor is found
            // the call counts as handled.
            executor.Execute(serviceCallData.CallPath, serviceCallData, serviceDesc, responseProducer, ref httpResponse);
            return true;
        }
    }
}
