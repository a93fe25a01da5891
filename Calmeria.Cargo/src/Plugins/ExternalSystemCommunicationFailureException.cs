using System;
using System.Runtime.Serialization;
using SupportLibrary.Exceptions;

namespace Calmeria.Cargo.Plugins
{
    /// <summary>
    /// Application exception for a failure in the communication with an external system
    /// </summary>
    [Serializable()]
    public class ExternalSystemCommunicationFailureException : WinTidApplicationException
    {
        #region Constructors

        // Constructor for serialization.
        protected ExternalSystemCommunicationFailureException(SerializationInfo info, StreamingContext context) : base(info, context) {}

        /// <summary>
        /// Description of an application exception</summary>
        public ExternalSystemCommunicationFailureException() { }

        /// <summary>
        /// Application exception from an inner exception</summary>
        /// <param name="Inner">Inner exception</param>
        public ExternalSystemCommunicationFailureException(Exception Inner) :
            base(Inner) { }

        /// <summary>
        /// Application exception from a message</summary>
        /// <param name="Message">Exception message</param>
        public ExternalSystemCommunicationFailureException(string Message) :
            base(Message) { }

        /// <summary>
        /// Application exception from a message and inner exception</summary>
        /// <param name="Message">Exception message</param>
        /// <param name="Inner">Inner exception</param>
        public ExternalSystemCommunicationFailureException(string Message, Exception Inner) :
            base(Message, Inner) { }

        #endregion
    }
}
