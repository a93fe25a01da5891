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
    public class TooManyHoursPerDayException : WinTidApplicationException
    {
        /// <summary>
        /// Protected serialization constructor that the runtime calls when deserializing the
        /// exception.
        /// </summary>
        protected TooManyHoursPerDayException(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public TooManyHoursPerDayException() { }
        public TooManyHoursPerDayException(Exception inner) : base(inner) { }
        public TooManyHoursPerDayException(string message) : base(message) { }
        public TooManyHoursPerDayException(string message, Exception inner) : base(message, inner) { }
    }
}
