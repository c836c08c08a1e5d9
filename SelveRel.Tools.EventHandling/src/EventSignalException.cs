/*
 * Declares a serializable exception type whose constructors only forward to the matching Exception
 * constructors, adding no fields or behaviour of its own.
 */
using System;

namespace SelveRel.Tools.EventHandling
{
    [Serializable]
    public class EventSignalException : Exception
    {
        public EventSignalException() { }
        public EventSignalException(string message) : base(message) { }
        public EventSignalException(string message, Exception innerException) : base(message, innerException) { }
        /// <summary>
        /// Serialization constructor rebuilds message and inner exception through the base class;
        /// it pairs with the Serializable attribute.
        /// </summary>
        protected EventSignalException(
          System.Runtime.Serialization.SerializationInfo info,
          System.Runtime.Serialization.StreamingContext context)
            : base(info, context) { }
    }
}
