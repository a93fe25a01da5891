/*
 * Declares a serializable application exception with no state beyond its base. It provides the
 * four usual public constructors and the protected serialization constructor, so handlers can
 * distinguish it only by its type.
 */
using SupportLibrary.Exceptions;
using System;
using System.Runtime.Serialization;

namespace Calmeria.Cargo
{
    [Serializable]
    public class PeriodContainsApprovedDaysException : WinTidApplicationException
    {
        protected PeriodContainsApprovedDaysException(SerializationInfo info, StreamingContext context) : base(info, context)
        {}

        public PeriodContainsApprovedDaysException()
        {
        }

        public PeriodContainsApprovedDaysException(Exception inner)
            : base(inner)
        {
        }

        public PeriodContainsApprovedDaysException(String message)
            : base(message)
        {
        }

        public PeriodContainsApprovedDaysException(String message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
