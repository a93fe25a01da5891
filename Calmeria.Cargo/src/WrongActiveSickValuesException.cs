/*
 * Defines a serializable application exception with the usual public constructors and a protected
 * deserialization constructor. It adds no fields, so code that catches it can only distinguish it
 * by its type.
 */
using SupportLibrary.Exceptions;
using System;
using System.Runtime.Serialization;

namespace Calmeria.Cargo
{
    [Serializable]
    public class WrongActiveSickValuesException : WinTidApplicationException
    {
        protected WrongActiveSickValuesException(SerializationInfo info, StreamingContext context) : base(info, context)
        {}

        public WrongActiveSickValuesException()
        {
        }

        public WrongActiveSickValuesException(Exception inner)
            : base(inner)
        {
        }

        public WrongActiveSickValuesException(String message)
            : base(message)
        {
        }

        public WrongActiveSickValuesException(String message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
