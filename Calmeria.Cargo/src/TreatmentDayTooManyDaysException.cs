/*
 * Declares a serializable application exception that adds nothing to its base besides the usual
 * constructor overloads and a protected deserialization constructor. Callers can distinguish it
 * from other exceptions only by its type.
 */
using SupportLibrary.Exceptions;
using System;
using System.Runtime.Serialization;

namespace Calmeria.Cargo
{
    [Serializable]
    public class TreatmentDayTooManyDaysException : WinTidApplicationException
    {
        protected TreatmentDayTooManyDaysException(SerializationInfo info, StreamingContext context) : base(info, context)
        {}

        public TreatmentDayTooManyDaysException()
        {
        }

        public TreatmentDayTooManyDaysException(Exception inner)
            : base(inner)
        {
        }

        public TreatmentDayTooManyDaysException(String message)
            : base(message)
        {
        }

        public TreatmentDayTooManyDaysException(String message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
