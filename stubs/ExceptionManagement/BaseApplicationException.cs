// Stand-in for the Microsoft.ApplicationBlocks.ExceptionManagement package (not served by any
// registry), written from this code's callers: the base class of the application's exceptions.
using System;
using System.Runtime.Serialization;

namespace Microsoft.ApplicationBlocks.ExceptionManagement
{
    [Serializable]
    public class BaseApplicationException : ApplicationException
    {
        public BaseApplicationException()
        {
        }

        public BaseApplicationException(string message) : base(message)
        {
        }

        public BaseApplicationException(string message, Exception inner) : base(message, inner)
        {
        }

        protected BaseApplicationException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
