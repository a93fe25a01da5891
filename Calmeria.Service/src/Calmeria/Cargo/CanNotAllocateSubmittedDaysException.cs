/*
 * Defines a serializable application exception derived from WinTidApplicationException, whose
 * constructors pass the message, inner exception or serialization data straight to the base class.
 */
using System;
using System.Runtime.Serialization;

using SupportLibrary.Exceptions;

namespace Calmeria.Cargo
{
    [Serializable]
    public class CanNotAllocateSubmittedDaysException : WinTidApplicationException
    {
        /// <summary>
        /// Protected serialization constructor that the runtime calls when rebuilding the exception
        /// from SerializationInfo during deserialization.
        /// </summary>
        protected CanNotAllocateSubmittedDaysException(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public CanNotAllocateSubmittedDaysException() { }
        public CanNotAllocateSubmittedDaysException(Exception inner) : base(inner) { }
        public CanNotAllocateSubmittedDaysException(string message) : base(message) { }
        public CanNotAllocateSubmittedDaysException(string message, Exception inner) : base(message, inner) { }
    }
}
