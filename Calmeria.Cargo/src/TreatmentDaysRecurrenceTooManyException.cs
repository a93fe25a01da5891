/*
 * Defines a serializable application exception with the standard public constructors and the
 * protected constructor used when deserializing. It holds no additional data, so code that handles
 * it can recognise it only by its type.
 */
using SupportLibrary.Exceptions;
using System;
using System.Runtime.Serialization;

namespace Calmeria.Cargo
{
    [Serializable]
    public class TreatmentDaysRecurrenceTooManyException : WinTidApplicationException
    {
        protected TreatmentDaysRecurrenceTooManyException(SerializationInfo info, StreamingContext context) : base(info, context)
        {}

        public TreatmentDaysRecurrenceTooManyException()
        {
        }

        public TreatmentDaysRecurrenceTooManyException(Exception inner)
            : base(inner)
        {
        }

        public TreatmentDaysRecurrenceTooManyException(String message)
            : base(message)
        {
        }

        public TreatmentDaysRecurrenceTooManyException(String message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
