using System;
using System.Runtime.Serialization;
using SupportLibrary.Exceptions;

namespace Calmeria.Cargo.Validation
{
    /// <summary>
    /// Custom exception for adding PermissionId context
    /// Error code is dynamically inserted so the exeption gets the value of the error code
    /// </summary>
    [Serializable]
    public class AccessDeniedException : WinTidApplicationException
    {
        #region Constructors

        /// <summary>
        /// Constructor for deserialization
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        protected AccessDeniedException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public AccessDeniedException()
        {
        }

        /// <summary>
        /// Inner exception
        /// </summary>
        /// <param name="Inner"></param>
        public AccessDeniedException(Exception Inner) : base(Inner)
        {
        }

        /// <summary>
        /// Insert message details
        /// </summary>
        /// <param name="Message"></param>
        public AccessDeniedException(string Message) : base(Message)
        {
        }

        /// <summary>
        /// Include an inner exception as well as the message
        /// </summary>
        /// <param name="Message"></param>
        /// <param name="Inner"></param>
        public AccessDeniedException(string Message, Exception Inner) : base(Message, Inner)
        {
        }

        #endregion
    }
}
