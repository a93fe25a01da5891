using System;
using System.Runtime.Serialization;
using SupportLibrary.Exceptions;

namespace Calmeria.Service
{
    /// <summary>
    /// An absence code is used on a page where its settings do not allow it; the message
    /// (ResourceName, ParamDictionary) names the pages where it may be used.
    /// </summary>
    [Serializable]
    public class AbsenceCodeNotAllowedException : WinTidApplicationException
    {
        protected AbsenceCodeNotAllowedException(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public AbsenceCodeNotAllowedException()
            : base() { }
    }
}
