/*
 * An exception type that adds nothing to WinTidApplicationException, so callers can catch this
 * case by its type; each constructor only forwards its arguments to the base.
 */
using System;
using System.Runtime.Serialization;
using SupportLibrary.Exceptions;

namespace Calmeria.Cargo.Ansatt
{
    ///<summary>
    /// EmailNotFoundException
    ///</summary>
    [Serializable]
    public class EmailNotFoundException : WinTidApplicationException
    {
        /// <summary>
        /// Used when a serialized instance is rebuilt, matching the Serializable attribute.
        /// </summary>
        protected EmailNotFoundException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        public EmailNotFoundException() : base()
        {
        }

        public EmailNotFoundException(Exception inner) : base(inner)
        {
        }

        public EmailNotFoundException(string message) : base(message)
        {
        }

        public EmailNotFoundException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
