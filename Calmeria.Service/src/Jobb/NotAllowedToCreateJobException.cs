using System;
using System.Runtime.Serialization;

using SupportLibrary.Exceptions;

namespace Calmeria.Service.Jobb
{
    /// <summary>
    /// A new job cannot be made: the project setup does not allow job generation, or no job name
    /// construction is set up.
    /// </summary>
    [Serializable]
    public class NotAllowedToCreateJobException : WinTidApplicationException
    {
        protected NotAllowedToCreateJobException(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public NotAllowedToCreateJobException() { }
        public NotAllowedToCreateJobException(string message) : base(message) { }
        public NotAllowedToCreateJobException(string message, Exception inner) : base(message, inner) { }
    }
}
