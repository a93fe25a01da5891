/*
 * Exception type with no members of its own: the public constructors pass a message, an inner
 * exception or both to WinTidApplicationException, and the protected constructor supports runtime
 * deserialization.
 */
using SupportLibrary.Exceptions;
using System;
using System.Runtime.Serialization;

namespace Calmeria.Cargo.Godkjenning
{
    [Serializable]
    public class MissingInOrOutRegistrationException : WinTidApplicationException
    {
        protected MissingInOrOutRegistrationException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }

        public MissingInOrOutRegistrationException()
        {
        }

        public MissingInOrOutRegistrationException(Exception inner)
            : base(inner)
        { }

        public MissingInOrOutRegistrationException(string message)
            : base(message)
        { }

        public MissingInOrOutRegistrationException(string message, Exception inner)
            : base(message, inner)
        { }
    }
}
