using SupportLibrary.Exceptions;
using System;
using System.Runtime.Serialization;

namespace Calmeria.Cargo
{
    /// <summary>
    /// Thrown when an operation requires a wage group to be present in the databasebut the
    /// wage group could not be found  in the database.
    /// </summary>
    [Serializable]
    public class WageGroupNotFoundException : WinTidApplicationException
    {
        public WageGroupNotFoundException() : base()
        {
        }

        public WageGroupNotFoundException(string message) : base(message)
        {
        }

        public WageGroupNotFoundException(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// Short hand constructor. 
        /// </summary>
        /// <param name="inner">Exception that caused this exception</param>
        public WageGroupNotFoundException(Exception inner) : base(inner) { }

        /// <summary>
        /// Serializing constructor.
        /// </summary>
        protected WageGroupNotFoundException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
