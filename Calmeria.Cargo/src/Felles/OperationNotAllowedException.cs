/*
 * Signals a refused operation on top of the shared application exception; each constructor only
 * forwards its arguments to the matching base constructor, adding no state.
 */
using System;
using System.Runtime.Serialization;
using SupportLibrary.Exceptions;

namespace Calmeria.Cargo.Felles
{
    [Serializable]
    public class OperationNotAllowedException : WinTidApplicationException
    {
        /// <summary>
        /// Deserialization constructor, which the formatter calls to rebuild the exception from
        /// stored data.
        /// </summary>
        protected OperationNotAllowedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public OperationNotAllowedException()
        {
        }

        public OperationNotAllowedException(Exception inner) : base(inner)
        {
        }

        public OperationNotAllowedException(String message)
            : base(message)
        {
        }

        public OperationNotAllowedException(String message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
