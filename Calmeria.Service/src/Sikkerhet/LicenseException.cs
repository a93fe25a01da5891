using System;
using System.Runtime.Serialization;
using SupportLibrary.Exceptions;

namespace Calmeria.Service.Sikkerhet
{
    /// <summary>
    /// Raised when the licence does not cover what was asked for. The raising object's type is kept
    /// as the source, and the kind of failure in Data["ExceptionType"].
    /// </summary>
    [Serializable]
    public class LicenseException : WinTidApplicationException
    {
        protected LicenseException(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public LicenseException(Type exceptionType, object sender, string message) : base(message)
        {
            Source = sender?.GetType().FullName;
            Data["ExceptionType"] = exceptionType?.FullName;
        }
    }
}
