/*
 * Defines a serializable application exception with the four standard public constructors and a
 * protected one for deserialization. It carries no state of its own, so catch blocks tell it apart
 * only by its type.
 */
using SupportLibrary.Exceptions;
using System;
using System.Runtime.Serialization;

namespace Calmeria.Cargo
{
    [Serializable]
    public class TreatmentDayNotWholeDayException : WinTidApplicationException
    {
        protected TreatmentDayNotWholeDayException(SerializationInfo info, StreamingContext context) : base(info, context)
        {}

        public TreatmentDayNotWholeDayException()
        {
        }

        public TreatmentDayNotWholeDayException(Exception inner)
            : base(inner)
        {
        }

        public TreatmentDayNotWholeDayException(String message)
            : base(message)
        {
        }

        public TreatmentDayNotWholeDayException(String message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
