/*
 * Sends each incoming HTTP request whose raw URI matches a configured regular expression to a REST
 * service handler chosen by HTTP verb. IsMatch takes the URI text after the end of the first regex
 * match as the method name. ReceivedHttpRequest wraps that name and the request in ServiceCallData
 * and passes it, with the shared response producer, to the handler's GET, PUT, POST or DELETE
 * entry point. A false return means only that the path did not match; once the path matches, the
 * request is always answered, with a plain-text 400 response when no handler accepts it.
 */
using System;
using System.Text.RegularExpressions;
using Core.Networking.Rest.Internal;
using Core.Networking.Rest.Internal.Entities;
using Core.Networking.Rest.Internal.Implementation;
using Core.Networking.Servers.Entities;
using Core.Networking.Servers.Internal;

namespace Core.Networking.Rest
{
    public class RestHttpRequestHandler
    {
        #region Variables

        private readonly IRestServiceRequestHandler _restRequestHandler;
        private readonly IHttpServerResponseProducer _responseProducer;
        private readonly Regex _pathExpression;

        #endregion

        /// <summary>
        /// The public constructor passes the repository in as the request handler and builds a
        /// default response producer that uses the default body serializer.
        /// </summary>
        public RestHttpRequestHandler(string beginPathExpression, RestServiceRepository repository) : this(beginPathExpression, repository, new DefaultHttpServerResponseProducer(new DefaultBodySerializer()))
        {

        }

        internal RestHttpRequestHandler(string beginPathExpression, IRestServiceRequestHandler restRequestHandler, IHttpServerResponseProducer responseProducer)
        {
            _restRequestHandler = restRequestHandler;
            _responseProducer = responseProducer;
            _pathExpression = new Regex(beginPathExpression, RegexOptions.Compiled | RegexOptions.CultureInvariant);
        }

        public bool ReceivedHttpRequest(ReceivedHttpRequest receivedHttpRequest, ref HttpServerResponse serverResponse)
        {
            string methodName;
            // This is the only place that returns false and leaves the request for other handlers;
            // every later path returns true.
            if (!IsMatch(receivedHttpRequest, out methodName))
            {
                return false;
            }

            ServiceCallData parameters = new ServiceCallData(methodName, receivedHttpRequest);
            switch (receivedHttpRequest.Method.ToUpperInvariant())
            {
                case "GET":
                    if (_restRequestHandler.HandleGet(parameters, _responseProducer, ref serverResponse))
                    {
                        return true;
                    }
                    break;

            }

            switch (receivedHttpRequest.Method.ToUpperInvariant())
            {
                case "PUT":
                    if (_restRequestHandler.HandlePut(parameters, _responseProducer, ref serverResponse))
                    {
                        return true;
                    }
                    break;

            }

            switch (receivedHttpRequest.Method.ToUpperInvariant())
            {
                case "POST":
                    if (_restRequestHandler.HandlePost(parameters, _responseProducer, ref serverResponse))
                    {
                        return true;
                    }
                    break;

            }

            switch (receivedHttpRequest.Method.ToUpperInvariant())
            {
                case "DELETE":
                    if (_restRequestHandler.HandleDelete(parameters, _responseProducer, ref serverResponse))
                    {
                        return true;
                    }
                    break;

            }

            // Reached for any verb other than the four above, such as PATCH or HEAD, or when the
            // handler for the verb returns false.
            DefaultHttpServerResponseSetterHelper.Set(ref serverResponse);
            DefaultHttpServerResponseHelper.SetStatus(System.Net.HttpStatusCode.BadRequest, "Method not found or wrong parameters", ref serverResponse);
            DefaultHttpServerResponseHelper.SetBodyAsPlainText("Method not found or wrong parameters", ref serverResponse);
            return true;
        }

        private bool IsMatch(ReceivedHttpRequest receivedHttpRequest, out string methodName)
        {
            methodName = null;
            if (string.IsNullOrEmpty(receivedHttpRequest.RawRequestUri))
            {
                return false;
            }

            Match pathMatch = _pathExpression.Match(receivedHttpRequest.RawRequestUri);
            if (!pathMatch.Success)
            {
                return false;
            }

            // Everything after the end of the match becomes the method name, including any query
            // string: with pattern ^/api/ and URI /api/GetUser?id=1, the name is GetUser?id=1.
            methodName = receivedHttpRequest.RawRequestUri.Substring(pathMatch.Index + pathMatch.Length);
            return true;
        }
    }
}
