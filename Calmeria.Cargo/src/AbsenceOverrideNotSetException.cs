/*
 * Declares a serializable exception deriving from WinTidApplicationException, with the standard
 * constructor set and two settable strings, FailureMessage and OverrideMessage, that a thrower
 * fills in after construction; the serialization constructor itself does not restore either one.
 */
using SupportLibrary.Exceptions;
using System;
using System.Runtime.Serialization;

namespace Calmeria.Cargo
{
    [Serializable]
    public class AbsenceOverrideNotSetException : WinTidApplicationException
    {
        protected AbsenceOverrideNotSetException(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public AbsenceOverrideNotSetException() { }

        public AbsenceOverrideNotSetException(Exception inner) : base(inner) { }

        public AbsenceOverrideNotSetException(string message) : base(message) { }

        public AbsenceOverrideNotSetException(string message, Exception inner) : base(message, inner) { }

        public string FailureMessage { get; set; }
        public string OverrideMessage { get; set; }
    }
}
