/*
 * Exception the managers and verifiers here raise to deny a right, carrying the refused right and
 * an error kind. It derives from ApplicationException, so the verifiers' handlers for
 * ArgumentException or InvalidCastException never intercept it.
 */
using System;
using Core.Resources;

namespace Core.AccessRights
{
    [Serializable]
    public class SecurityException : ApplicationException
    {
        public enum ErrorType
        {
            Undefined = 0,
            AcquireError,
            AcquireCancelled
        }


        private readonly IAccessRight accessRight;
        private readonly ErrorType securityErrorType;

        /// <summary>
        /// The kind defaults to Undefined.
        /// </summary>
        public SecurityException(IAccessRight accessRight, string message) : this(accessRight, message, ErrorType.Undefined)
        {
        }

        public SecurityException(IAccessRight accessRight, string message, ErrorType securityErrorType) :
            base(message)
        {
            this.accessRight = accessRight;
            this.securityErrorType = securityErrorType;
        }

        public IAccessRight AccessRight
        {
            get { return accessRight; }
        }

        public ErrorType SecurityErrorType
        {
            get { return securityErrorType; }
        }
    }
}
