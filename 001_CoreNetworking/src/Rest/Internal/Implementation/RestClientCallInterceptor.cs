/*
 * Castle DynamicProxy interceptor behind a client proxy. For each intercepted call it looks up the
 * service name and MethodCallInfo, works out the parameters for this call, and builds a serializer
 * from them. InternalRestClientCallHelper then runs the HTTP call whose request comes from the
 * request producer, and whatever the helper returns becomes the proxy call's return value.
 */
using System;
using Castle.DynamicProxy;
using Core.Networking.Rest.Internal.Entities;

namespace Core.Networking.Rest.Internal.Implementation
{
	/// <summary>
	/// Turns each call on a client proxy into an HTTP call to serviceUri/serviceName/callPath and
	/// returns its result.
	/// </summary>
	internal class RestClientCallInterceptor : IInterceptor
	{
		private readonly Type _serviceType;
		private readonly string _serviceUri;
		private readonly IClientCallMethodRepository _methodRepository;
		private readonly IClientHttpWebRequestProducer _requestProducer;
		private readonly RestServiceClientCreatorParams _parameters;

		public RestClientCallInterceptor(Type serviceType, string serviceUri, IClientCallMethodRepository methodRepository,
			IClientHttpWebRequestProducer requestProducer, RestServiceClientCreatorParams parameters)
		{
			_serviceType = serviceType;
			_serviceUri = serviceUri;
			_methodRepository = methodRepository;
			_requestProducer = requestProducer;
			_parameters = parameters;
		}

		public void Intercept(IInvocation invocation)
		{
			string serviceName;
			MethodCallInfo methodCallInfo;
			// A method the repository does not know cannot be sent, so the call fails before any
			// request is built.
			if (!_methodRepository.TryGet(_serviceType, invocation.Method, out serviceName, out methodCallInfo))
			{
				throw new NotSupportedException(invocation.Method + " is not a REST method of " + _serviceType);
			}

			// Parameters are worked out before the serializer and the request are created, so both
			// use the same settings for this call.
			RestServiceClientCreatorParams parameters = RestServiceClientNextCallParamsContext.SetupParametersAndClearContext(_serviceType, invocation.Method, _parameters);
			string hostAndServiceNamePath = _serviceUri + "/" + serviceName;
			// A new serializer for each call, built from this call's body-logging, encryption and
			// XML-namespace settings.
			var callHelper = new InternalRestClientCallHelper(new DefaultBodySerializer(parameters.Logger.LogBody, parameters.Logger.Encryption, parameters.XmlIgnoreNamespaces));
			// The request producer is passed as a delegate, so the request is built only when the
			// helper invokes it, with the proxy call's own arguments.
			invocation.ReturnValue = callHelper.PerformRestCall(
				() => _requestProducer.Create(hostAndServiceNamePath, methodCallInfo, invocation.Arguments, parameters),
				hostAndServiceNamePath, serviceName, methodCallInfo.CallAttribute, invocation.Method.ReturnType, parameters);
		}
	}
}
