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
    public class CanNotAllocateApprovedDaysException : WinTidApplicationException
    {
        /// <summary>
        /// Protected serialization constructor that the runtime calls when rebuilding the exception
        /// from SerializationInfo during deserialization.
        /// </summary>
        protected CanNotAllocateApprovedDaysException(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public CanNotAllocateApprovedDaysException() { }
        public CanNotAllocateApprovedDaysException(Exception inner) : base(inner) { }
        public CanNotAllocateApprovedDaysException(string message) : base(message) { }
        public CanNotAllocateApprovedDaysException(string message, Exception inner) : base(message, inner) { }
    }
}
