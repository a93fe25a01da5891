/*
 * Defines a serializable application exception with the four usual public constructors and the
 * protected one used when deserializing. It adds no state of its own, so a catch block can tell it
 * apart from other exceptions only by its type.
 */
using System;
using System.Runtime.Serialization;
using SupportLibrary.Exceptions;

namespace Calmeria.Cargo
{
    [Serializable]
    public class AwaitingSickExceeds16DaysException : WinTidApplicationException
    {
        protected AwaitingSickExceeds16DaysException(SerializationInfo info, StreamingContext context) : base(info, context)
        {}

        public AwaitingSickExceeds16DaysException()
        {
        }

        public AwaitingSickExceeds16DaysException(Exception inner)
            : base(inner)
        {
        }

        public AwaitingSickExceeds16DaysException(String message)
            : base(message)
        {
        }

        public AwaitingSickExceeds16DaysException(String message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
