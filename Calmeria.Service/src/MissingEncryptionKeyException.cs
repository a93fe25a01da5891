using System;
using System.Runtime.Serialization;
using SupportLibrary.Exceptions;

namespace Calmeria.Service
{
    /// <summary>
    /// Encrypted data cannot be read because the encryption key is missing or wrong.
    /// </summary>
    [Serializable]
    public class MissingEncryptionKeyException : WinTidApplicationException
    {
        protected MissingEncryptionKeyException(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public MissingEncryptionKeyException(string message)
            : base(message) { }
    }
}
