/*
 * Defines a serializable application exception derived from WinTidApplicationException, whose
 * constructors pass the message, inner exception or serialization data to the base class.
 */
using System;
using System.Runtime.Serialization;

using SupportLibrary.Exceptions;

namespace Calmeria.Cargo
{
    [Serializable]
    public class WeekIsNotSplitException : WinTidApplicationException
    {
        /// <summary>
        /// Protected constructor that the runtime calls when deserializing the exception.
        /// </summary>
        protected WeekIsNotSplitException(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public WeekIsNotSplitException() { }
        public WeekIsNotSplitException(Exception inner) : base(inner) { }
        public WeekIsNotSplitException(string message) : base(message) { }
        public WeekIsNotSplitException(string message, Exception inner) : base(message, inner) { }
    }
}
