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
    public class CanNotDeleteRowWithValuesException : WinTidApplicationException
    {
        /// <summary>
        /// Protected serialization constructor that the runtime calls when rebuilding the exception
        /// from SerializationInfo during deserialization.
        /// </summary>
        protected CanNotDeleteRowWithValuesException(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public CanNotDeleteRowWithValuesException() { }
        public CanNotDeleteRowWithValuesException(Exception inner) : base(inner) { }
        public CanNotDeleteRowWithValuesException(string message) : base(message) { }
        public CanNotDeleteRowWithValuesException(string message, Exception inner) : base(message, inner) { }
    }
}
