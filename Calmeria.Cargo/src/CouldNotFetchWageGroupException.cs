/*
 * Exception type with no members of its own. Its constructors forward a message, an inner
 * exception or serialization data to WinTidApplicationException, and the protected one rebuilds a
 * serialized instance.
 */
using SupportLibrary.Exceptions;
using System;
using System.Runtime.Serialization;

namespace Calmeria.Cargo
{
    [Serializable]
    public class CouldNotFetchWageGroupException : WinTidApplicationException
    {
        public CouldNotFetchWageGroupException() : base()
        {
        }

        public CouldNotFetchWageGroupException(string message) : base(message)
        {
        }

        public CouldNotFetchWageGroupException(string message, Exception inner) : base(message, inner)
        {
        }

        public CouldNotFetchWageGroupException(Exception inner) : base(inner)
        {
        }

        protected CouldNotFetchWageGroupException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
