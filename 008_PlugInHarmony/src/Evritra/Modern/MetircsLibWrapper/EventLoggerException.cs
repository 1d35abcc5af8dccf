/*
 * Declares an exception type with no state of its own, passing message, inner exception or
 * serialized data straight to the base Exception.
 */
namespace Evritra.Modern.MetircsLibWrapper
{
    using System;
    using System.Runtime.Serialization;

    [Serializable]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public class EventLoggerException : Exception
    {
        public EventLoggerException()
        {
        }

        public EventLoggerException(string message) : base(message)
        {
        }

        public EventLoggerException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Lets serialization rebuild the exception; the base restores its message and inner
        /// exception from info.
        /// </summary>
        protected EventLoggerException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
