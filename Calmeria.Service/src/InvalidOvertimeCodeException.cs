using System;
using System.Runtime.Serialization;
using SupportLibrary.Exceptions;

namespace Calmeria.Service
{
    /// <summary>
    /// A registration from a terminal names an overtime code that does not exist for the user.
    /// </summary>
    [Serializable]
    public class InvalidOvertimeCodeException : WinTidApplicationException
    {
        protected InvalidOvertimeCodeException(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public InvalidOvertimeCodeException(string message)
            : base(message) { }
    }
}
