/*
 * Exception type for an approver lacking approval privileges; it adds no members, and its
 * protected constructor lets runtime serialization rebuild it.
 */
using SupportLibrary.Exceptions;
using System;
using System.Runtime.Serialization;

namespace Calmeria.Cargo.Godkjenning
{
    [Serializable]
    public class MissingApprovalPrivilegesException : WinTidApplicationException
    {
        public MissingApprovalPrivilegesException() { }
        public MissingApprovalPrivilegesException(string message) : base(message) { }

        protected MissingApprovalPrivilegesException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }
}
