using System;
using System.Runtime.Serialization;
using SupportLibrary.Exceptions;

namespace Calmeria.Cargo.AML
{
    /// <summary>
    /// This excpetion is thrown when trying to get the current valid AML setup and there are no valid setup for that person.
    /// Person has failed to be put on a AML setup before the first wintid release.
    /// </summary>
    [Serializable]
    public class AmlSetupNotFoundException : WinTidApplicationException
    {
        /// <summary>
        /// Serialization constructor, needed so the exception can be rebuilt after crossing a
        /// serialization boundary.
        /// </summary>
        protected AmlSetupNotFoundException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        public AmlSetupNotFoundException()
        {
        }

        public AmlSetupNotFoundException(Exception inner) : base(inner)
        {
        }

        public AmlSetupNotFoundException(string message) : base(message)
        {
        }

        public AmlSetupNotFoundException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
