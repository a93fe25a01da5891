/*
 * Exception type adding nothing to WinTidApplicationException. Each constructor forwards its
 * message, inner exception or serialization data to the base class, and the protected constructor
 * lets a serialized instance be restored.
 */
using SupportLibrary.Exceptions;
using System;
using System.Runtime.Serialization;

namespace Calmeria.Cargo
{
    [Serializable]
    public class Exceeding1000ItemsNotSupportedException : WinTidApplicationException
    {
        public Exceeding1000ItemsNotSupportedException() : base()
        {
        }

        public Exceeding1000ItemsNotSupportedException(string message) : base(message)
        {
        }

        public Exceeding1000ItemsNotSupportedException(string message, Exception inner) : base(message, inner)
        {
        }
        public Exceeding1000ItemsNotSupportedException(Exception inner) : base(inner) { }

        protected Exceeding1000ItemsNotSupportedException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
