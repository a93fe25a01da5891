using System;
using System.Runtime.Serialization;
using SupportLibrary.Exceptions;

namespace Calmeria.Service
{
    /// <summary>
    /// Log-on is refused because the stored password is not a hash while legacy passwords are off.
    /// </summary>
    [Serializable]
    public class PasswordNotHashedException : WinTidApplicationException
    {
        protected PasswordNotHashedException(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public PasswordNotHashedException(string message)
            : base(message) { }
    }
}
