/*
 * Lets code on one thread queue changes to the client settings for its next call only.
 * ChangeParametersForNextCall adds handlers to a thread-static multicast delegate.
 * SetupParametersAndClearContext runs them on a clone of the given settings and then clears the
 * field, so later calls on that thread get the settings unmodified.
 */
using System;
using System.Reflection;
using Core.Tools;
using Core.Types;

namespace Core.Networking.Rest {

    public static class RestServiceClientNextCallParamsContext
    {
        public delegate void ChangeRestServiceClientCreatorParamsDelegate([NotNull] Type serviceType, [NotNull] MethodInfo methodInfo, [NotNull] RestServiceClientCreatorParams paremeters);

        /// <summary>
        /// With ThreadStatic, each thread has its own field, so handlers registered on one thread
        /// never affect a call made on another.
        /// </summary>
        [ThreadStatic, CanBeNull]
        static ChangeRestServiceClientCreatorParamsDelegate _changeParametersEvent;

        public static void ChangeParametersForNextCall([NotNull] ChangeRestServiceClientCreatorParamsDelegate changeParametersDelegate)
        {
            // The handler is combined with earlier ones rather than replacing them, so every
            // handler registered before the next call runs, in registration order.
            _changeParametersEvent += changeParametersDelegate;
        }

        [NotNull, MustUseReturnValue]
        internal static RestServiceClientCreatorParams SetupParametersAndClearContext([NotNull] Type serviceType, [NotNull] MethodInfo methodInfo, [NotNull] RestServiceClientCreatorParams parameters)
        {
            RestServiceClientCreatorParams setUpParameters = parameters;

            var changeParametersEvent = _changeParametersEvent;
            if (changeParametersEvent != null) {
                // Handlers edit a clone, so the caller's shared settings are untouched. When no
                // handler is queued, the original object itself is returned.
                setUpParameters = parameters.Clone();

                try {
                    // If a handler throws, later handlers in the delegate do not run. The error is
                    // logged, and the clone is still returned with whatever changes were made
                    // before the failure.
                    changeParametersEvent(serviceType, methodInfo, setUpParameters);
                }
                catch (Exception e) {
                    Log.Instance.LogError("RestServiceClientNextCallParamsContext: Error setting up RestServiceClientCreatorParams parameters: {0}", e);
                }
                // The field is cleared even after a failure, so queued changes never carry over
                // into a following call.
                _changeParametersEvent = null;
            }

            return setUpParameters;
        }
    }
}
