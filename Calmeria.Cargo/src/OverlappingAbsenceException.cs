using System;
using System.Runtime.Serialization;
using SupportLibrary.Exceptions;

namespace Calmeria.Cargo
{
    /// <summary>
    /// Serializable requires the protected serialization constructor at the bottom. Removing that
    /// constructor breaks deserialization of this exception.
    /// </summary>
    [Serializable()]
    public class OverlappingAbsenceException : WinTidApplicationException
    {
        //Default Ctor
        public OverlappingAbsenceException()
        {
        }

        //Ctor med inner execption satt
        public OverlappingAbsenceException(Exception inner) : base(inner)
        {
        }

        //Ctor med KundeMelding
        public OverlappingAbsenceException(string message) : base(message)
        {
        }

        //Ctor med KundeMelding og Inner exception
        public OverlappingAbsenceException(string message, Exception inner) : base(message,inner)
        {
        }

        //Ctor til serialisering
        protected OverlappingAbsenceException(SerializationInfo info, StreamingContext context) : base(info,context)
        {
            
        }
    }
}
