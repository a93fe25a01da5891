/*
 * Defines a serializable application exception with message and inner-exception constructors and a
 * protected deserialization constructor. It carries nothing beyond what the base class holds, so
 * handlers can recognise it only by its type.
 */
using SupportLibrary.Exceptions;
using System;
using System.Runtime.Serialization;

namespace Calmeria.Cargo
{
    [Serializable]
    public class ChangedAbsenceDateFromApprovedDateException : WinTidApplicationException
    {
        protected ChangedAbsenceDateFromApprovedDateException(SerializationInfo info, StreamingContext context) : base(info, context)
        {}

        public ChangedAbsenceDateFromApprovedDateException()
        {
        }

        public ChangedAbsenceDateFromApprovedDateException(Exception inner)
            : base(inner)
        {
        }

        public ChangedAbsenceDateFromApprovedDateException(String message)
            : base(message)
        {
        }

        public ChangedAbsenceDateFromApprovedDateException(String message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
