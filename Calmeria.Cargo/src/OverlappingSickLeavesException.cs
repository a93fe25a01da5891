/*
 * Defines a serializable application exception with the standard public constructors and a
 * protected deserialization constructor. It holds no extra data, so code that catches it can only
 * identify it by its type.
 */
using SupportLibrary.Exceptions;
using System;
using System.Runtime.Serialization;

namespace Calmeria.Cargo
{
    [Serializable]
    public class OverlappingSickLeavesException : WinTidApplicationException
    {
        protected OverlappingSickLeavesException(SerializationInfo info, StreamingContext context) : base(info, context)
        {}

        public OverlappingSickLeavesException()
        {
        }

        public OverlappingSickLeavesException(Exception inner)
            : base(inner)
        {
        }

        public OverlappingSickLeavesException(String message)
            : base(message)
        {
        }

        public OverlappingSickLeavesException(String message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
