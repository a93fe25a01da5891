/*
 * Exception for failures while registering, derived from WinTidApplicationException. Every
 * constructor only forwards its arguments to the matching base constructor. The protected one lets
 * the exception be rebuilt during serialization.
 */
using SupportLibrary.Exceptions;
using System;
using System.Runtime.Serialization;

namespace Calmeria.Cargo.Registrering
{
    /// <summary>
    /// An exception class used by Stempelklokken logic when registering.
    /// </summary>
    [Serializable]
    public class RegistrationException : WinTidApplicationException
    {
        /// <summary>
        /// Serialization ctor.
        /// </summary>
        protected RegistrationException(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public RegistrationException()
            : base() { }

        public RegistrationException(Exception inner)
            : base(inner) { }

        public RegistrationException(string message)
            : base(message) { }

        public RegistrationException(string message, Exception inner)
            : base(message, inner) { }
    }
}
