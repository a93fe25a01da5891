using System;
using System.Runtime.Serialization;
using SupportLibrary.Exceptions;

namespace Calmeria.Cargo.Registrering
{
    /// <summary>
    /// An exception when registering extra and would need to record absence with a 
    /// political absence reason code, but mandatory reason text is not supplied.
    /// </summary>
    [Serializable]
    public class MissingExtraReasonTextException : WinTidApplicationException
    {
        /// <summary>
        /// Serialization ctor.
        /// </summary>
        protected MissingExtraReasonTextException(SerializationInfo info, StreamingContext context) : base(info, context) { }

        /// <summary>
        /// Thrown when extra is registered with an absence reason code that requires a text and
        /// none is given.
        /// </summary>
        public MissingExtraReasonTextException()
            : base() { }

        public MissingExtraReasonTextException(Exception inner)
            : base(inner) { }

        public MissingExtraReasonTextException(string message)
            : base(message) { }

        public MissingExtraReasonTextException(string message, Exception inner)
            : base(message, inner) { }
    }
}
