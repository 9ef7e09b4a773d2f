/*
 * Runs a REST call inside one uniform error handler and reports the outcome as a Result instead of
 * an exception. A caller can pass a callback that configures a ConfigCreator: logging and a
 * service name, handlers per HTTP status, an error display callback, and rethrowing of unknown
 * errors. Execute applies that configuration, invokes the action, then logs and dispatches
 * according to the exception type it catches. Result carries the outcome kind, the HTTP status, a
 * non-null message and the exception. The private Log helper formats messages and routes them to
 * the shared logger by level.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using Core.Tools;
using Core.Types;

namespace Core.Networking.Rest
{
    public static class RestServiceClientTemplate
    {
        /// <summary>
        /// A lambda cannot assign an out parameter, so the return value is captured through a local
        /// in a closure. If the action fails and nothing is rethrown, result is default(T).
        /// </summary>
        public static Result Execute<T>([NotNull] Func<T> action, out T result, [NotNull] Action<ConfigCreator> configCreator)
        {
            var tmp = default(T);
            Result res = Execute(() => tmp = action(), configCreator);
            result = tmp;
            return res;
        }

        /// <summary>
        /// Passing no callback keeps the ConfigCreator defaults: logging on, success logged, no
        /// service name, no rethrow and no display callback.
        /// </summary>
        public static Result Execute([NotNull] Action action)
        {
            return Execute(action, null);
        }

        /// <summary>
        /// Invokes a rest service handling possible exceptions automatically.
        /// </summary>
        /// <param name="action"></param>
        /// <param name="configCreatorCallback">delegate to configure error handling and result handling.</param>
        /// <returns></returns>
        public static Result Execute([NotNull] Action action, [CanBeNull] Action<ConfigCreator> configCreatorCallback)
        {
            // The configuration is built before the action runs, so its settings apply to
            // whichever branch follows.
            var configCreator = new ConfigCreator();
            if (configCreatorCallback != null) {
                configCreatorCallback(configCreator);
            }

            try {
                action();

                // Only LogSuccessfulResult gates this message. DisableLogging alone does not
                // silence it; it takes SetLogSuccessfulResult(false).
                if (configCreator.LogSuccessfulResult)
                {
                    Log("Rest Call OK", "Success", configCreator.ServiceNameForLogging, LogAs.Info);
                }

                return Result.CreateSuccess();
            }
            catch (RestServiceException ex)
            {
                // This catch must stay above the general Exception catch or it would never be
                // reached. It is the only branch that consults the per-status handlers. The status
                // handler runs first, then ShowErrorMsgAction, and both receive the same Result.
                Result result = Result.CreateRestServiceError(ex.HttpStatusCode, ex.Message, ex);
                if (configCreator.LoggingEnabled)
                {
                    Log(ex.HttpStatusCode + ": " + ex.Message, "RestServiceException", configCreator.ServiceNameForLogging, LogAs.Warning);
                }
                
                Action<Result> action2Perform;
                // Dictionary keys allow at most one handler per status code. Codes with no
                // registered handler simply skip this step.
                if (configCreator.HttpStatusToActionDictionary.TryGetValue(ex.HttpStatusCode, out action2Perform))
                {
                    action2Perform(result);
                }

                if (configCreator.ShowErrorMsgAction != null)
                {
                    configCreator.ShowErrorMsgAction(result);
                }

                return result;
            }
            catch (SocketException ex)
            {
                // Socket and web failures produce a Result whose HttpStatusCode is Unused, and no
                // per-status handler is run for them.
                Result result = Result.CreateExceptionResult(Result.CallResult.SocketException, ex.Message, ex);
                if (configCreator.LoggingEnabled)
                {
                    Log(ex.Message, "SocketException", configCreator.ServiceNameForLogging, LogAs.Error);
                }

                if (configCreator.ShowErrorMsgAction != null)
                {
                    configCreator.ShowErrorMsgAction(result);
                }

                return result;
            }
            catch (WebException ex)
            {
                Result result = Result.CreateExceptionResult(Result.CallResult.WebException, ex.Message, ex);
                if (configCreator.LoggingEnabled)
                {
                    Log(ex.Message, "WebException", configCreator.ServiceNameForLogging, LogAs.Error);
                }

                if (configCreator.ShowErrorMsgAction != null)
                {
                    configCreator.ShowErrorMsgAction(result);
                }

                return result;
            }
            catch (Exception ex)
            {
                Result result = Result.CreateExceptionResult(Result.CallResult.UnknownException, ex.Message, ex);
                if (configCreator.LoggingEnabled)
                {
                    // The exception object itself is passed, so the logged text comes from its
                    // ToString (type, message and stack) rather than only Message.
                    Log(ex, "Exception", configCreator.ServiceNameForLogging, LogAs.Error);
                }

                if (configCreator.ShowErrorMsgAction != null)
                {
                    configCreator.ShowErrorMsgAction(result);
                }

                if (configCreator.RethrowUnknownErrors)
                {
                    // A bare throw keeps the original stack trace. Logging and the display
                    // callback have already run, and the caller receives no Result.
                    throw;
                }

                return result;
            }
        }

        private static void Log([NotNull] object message, [NotNull] string exceptionName, [CanBeNull] string serviceName, LogAs logAs)
        {
            // For example, service "Orders", name "RestServiceException" and message "NotFound:
            // Item missing" give "[Orders:RestServiceException]: NotFound: Item missing." A null
            // or empty service name drops the prefix.
            string logMessage = string.IsNullOrEmpty(serviceName) 
                                ? string.Format("[{0}]: {1}.", exceptionName, message)
                                : string.Format("[{0}:{1}]: {2}.", serviceName, exceptionName, message);

            switch (logAs)
            {
                case LogAs.Info:
                    Core.Tools.Log.Instance.LogInfo(logMessage);
                    break;
                case LogAs.Warning:
                    Core.Tools.Log.Instance.LogWarning(logMessage);
                    break;
                case LogAs.Error:
                    Core.Tools.Log.Instance.LogError(logMessage);
                    break;
            }
        }

        /// <summary>
        /// The constructor is private, so instances come only from the three factory methods below.
        /// </summary>
        public class Result
        {
            public enum CallResult
            {
                Success,
                RestServiceException,
                SocketException,
                WebException,
                UnknownException,
            }

            /// <summary>
            /// Derived from Value, so it is true only for CallResult.Success.
            /// </summary>
            public bool Success { get { return Value == CallResult.Success; } }
            public CallResult Value { get; private set; }
            public HttpStatusCode HttpStatusCode { get; private set; }
            [NotNull] public string ErrorMessage { get; private set; }
            [CanBeNull] public Exception Exception { get; private set; }

            /// <summary>
            /// ErrorMessage starts empty and the factories replace null with empty, so it is never
            /// null.
            /// </summary>
            private Result()
            {
                ErrorMessage = string.Empty;
            }

            internal static Result CreateSuccess()
            {
                return new Result
                       {
                           Value = CallResult.Success,
                           HttpStatusCode = HttpStatusCode.OK,
                           ErrorMessage = string.Empty,
                           Exception = null
                       };
            }

            internal static Result CreateRestServiceError(HttpStatusCode httpStatusCode, [CanBeNull] string errorMessage, Exception exception)
            {
                return new Result
                {
                    Value = CallResult.RestServiceException,
                    HttpStatusCode = httpStatusCode,
                    ErrorMessage = errorMessage ?? string.Empty,
                    Exception = exception
                };
            }

            internal static Result CreateExceptionResult(CallResult callResult, [CanBeNull] string errorMessage, Exception exception)
            {
                return new Result
                {
                    Value = callResult,
                    HttpStatusCode = HttpStatusCode.Unused,
                    ErrorMessage = errorMessage ?? string.Empty,
                    Exception = exception
                };
            }
        }

        /// <summary>
        /// A fluent builder: every public method returns this for chaining. Its internal
        /// constructor means only this assembly, here Execute, creates it.
        /// </summary>
        public class ConfigCreator
        {
            internal Dictionary<HttpStatusCode, Action<Result>> HttpStatusToActionDictionary;

            internal ConfigCreator()
            {
                LoggingEnabled = true;
                LogSuccessfulResult = true;
                ServiceNameForLogging = null;
                RethrowUnknownErrors = false;
                ShowErrorMsgAction = null;
                HttpStatusToActionDictionary = new Dictionary<HttpStatusCode, Action<Result>>();
            }

            internal bool LoggingEnabled { get; set; }
            internal bool LogSuccessfulResult { get; set; }
            internal string ServiceNameForLogging { get; set; }
            internal bool RethrowUnknownErrors { get; set; }
            internal Action<Result> ShowErrorMsgAction { get; set; }

            public ConfigCreator OnHttpErrorStatusCode(HttpStatusCode code, [NotNull] Action<Result> action)
            {
                HttpStatusToActionDictionary[code] = action;
                return this;
            }

            public ConfigCreator OnHttpErrorStatusCode(HttpStatusCode code, [NotNull] Action action)
            {
                // The parameterless action is wrapped so it fits the same dictionary and ignores
                // the Result. Both overloads share one slot per code, so the last registration
                // wins.
                HttpStatusToActionDictionary[code] = dummy => action();
                return this;
            }

            /// <summary>
            /// This also overwrites any earlier service name. Passing null makes later messages
            /// unprefixed.
            /// </summary>
            public ConfigCreator EnableLogging([CanBeNull] string serviceNameForLogging)
            {
                ServiceNameForLogging = serviceNameForLogging;
                LoggingEnabled = true;
                return this;
            }

            public ConfigCreator DisableLogging()
            {
                LoggingEnabled = false;
                return this;
            }
            
            public ConfigCreator SetRethrowUnknownErrors(bool value)
            {
                RethrowUnknownErrors = value;
                return this;
            }

            public ConfigCreator SetLogSuccessfulResult(bool value)
            {
                LogSuccessfulResult = value;
                return this;
            }

            /// <summary>
            /// Sets up a delegate that will be invoced by Execute() method if an exception occours while executing the action, so code can define
            /// if the error should or shouldn't be visually shown (Show the error to the user).
            /// The action will never be called if the action runs successfuly.
            /// </summary>
            /// <param name="showErrorMsgAction"></param>
            public ConfigCreator ShowError([NotNull] Action<Result> showErrorMsgAction)
            {
                // A later call replaces an earlier one. Execute calls the stored delegate in every
                // failure branch, after logging.
                ShowErrorMsgAction = showErrorMsgAction;
                return this;
            }
        }

        /// <summary>
        /// Each value has a matching case in Log.
        /// </summary>
        private enum LogAs
        {
            Info,
            Warning,
            Error
        }
    }
}
