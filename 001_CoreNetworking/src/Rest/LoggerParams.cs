/*
 * Holds five boolean switches and can copy itself, so a caller can change the copy without
 * touching the original.
 */
using Core.Types;

namespace Core.Networking.Rest
{
    public class LoggerParams
    {
        public bool LogInternalExceptions { get; set; }
        public bool LogCallPath { get; set; }
        public bool LogBody { get; set; }
        public bool LogExpandedInternalState { get; set; }
        public bool Encryption { get; set; }

        /// <summary>
        /// Creates a copy of this instance (deep-copy)
        /// </summary>
        /// <returns></returns>
        [NotNull]
        public LoggerParams Clone()
        {
            // Every member is a bool, so copying each one gives a fully independent instance. A
            // flag added to the class must also be added here, or the copy silently gets false for
            // it.
            return new LoggerParams
                   {
                       LogInternalExceptions = LogInternalExceptions,
                       LogCallPath = LogCallPath,
                       LogBody = LogBody,
                       LogExpandedInternalState = LogExpandedInternalState,
                       Encryption = Encryption
                   };
        }
    }
}
