/*
 * Exception type for calculation failures; each constructor form, including the message and inner
 * exception ones, passes its arguments straight to WinTidApplicationException.
 */
using System;
using System.Runtime.Serialization;
using SupportLibrary.Exceptions;

namespace Calmeria.Cargo
{
    /// <summary>
    /// The Serializable attribute and the protected (info, context) constructor let instances be
    /// serialized and rebuilt.
    /// </summary>
    [Serializable ()]
    public class CalculationFailedException : WinTidApplicationException
    {
        #region Constructors

        //Deserialization constructor.
        protected CalculationFailedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        // Constructs a new Exception instance.
        public CalculationFailedException() : base()
        {
        }
        public CalculationFailedException(Exception inner): base(inner)
        {
        }
        public CalculationFailedException(string message): base(message)   
        {
        }
        public CalculationFailedException(string message, Exception inner): base (message, inner)
        {
        }
        #endregion
    }
}
