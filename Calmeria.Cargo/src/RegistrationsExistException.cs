/*
 * Defines a serializable application exception that adds no fields. It has the usual message and
 * inner-exception constructors and a protected deserialization constructor, so it can be
 * recognised only by its type.
 */
using SupportLibrary.Exceptions;
using System;
using System.Runtime.Serialization;

namespace Calmeria.Cargo
{
    [Serializable]
    public class RegistrationsExistException : WinTidApplicationException
    {
        protected RegistrationsExistException(SerializationInfo info, StreamingContext context) : base(info, context)
        {}

        public RegistrationsExistException()
        {
        }

        public RegistrationsExistException(Exception inner)
            : base(inner)
        {
        }

        public RegistrationsExistException(String message)
            : base(message)
        {
        }

        public RegistrationsExistException(String message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
