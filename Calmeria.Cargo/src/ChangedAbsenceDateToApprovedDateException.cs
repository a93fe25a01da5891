/*
 * Declares a serializable application exception that adds no fields to its base. It offers the
 * standard public constructor overloads and a protected constructor for deserialization, so code
 * that catches it can distinguish it only by its type.
 */
using SupportLibrary.Exceptions;
using System;
using System.Runtime.Serialization;

namespace Calmeria.Cargo
{
    [Serializable]
    public class ChangedAbsenceDateToApprovedDateException : WinTidApplicationException
    {
        protected ChangedAbsenceDateToApprovedDateException(SerializationInfo info, StreamingContext context) : base(info, context)
        {}

        public ChangedAbsenceDateToApprovedDateException()
        {
        }

        public ChangedAbsenceDateToApprovedDateException(Exception inner)
            : base(inner)
        {
        }

        public ChangedAbsenceDateToApprovedDateException(String message)
            : base(message)
        {
        }

        public ChangedAbsenceDateToApprovedDateException(String message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
