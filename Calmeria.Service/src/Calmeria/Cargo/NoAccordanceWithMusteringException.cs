/*
 * Defines a serializable application exception derived from WinTidApplicationException, whose
 * constructors pass the message, inner exception or serialization data straight to the base class.
 */
using System;
using System.Runtime.Serialization;

using SupportLibrary.Exceptions;

namespace Calmeria.Cargo
{
    [Serializable]
    public class NoAccordanceWithMusteringException : WinTidApplicationException
    {
        /// <summary>
        /// Protected serialization constructor that the runtime calls when rebuilding the exception
        /// from SerializationInfo.
        /// </summary>
        protected NoAccordanceWithMusteringException(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public NoAccordanceWithMusteringException() { }
        public NoAccordanceWithMusteringException(Exception inner) : base(inner) { }
        public NoAccordanceWithMusteringException(string message) : base(message) { }
        public NoAccordanceWithMusteringException(string message, Exception inner) : base(message, inner) { }
    }
}
