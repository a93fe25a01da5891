using System;
using System.Runtime.Serialization;
using SupportLibrary.Exceptions;

namespace Calmeria.Service
{
    /// <summary>
    /// A save is refused because the data in the database changed after the caller fetched it.
    /// </summary>
    [Serializable]
    public class DataChangedSinceLastFetchedException : WinTidApplicationException
    {
        protected DataChangedSinceLastFetchedException(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public DataChangedSinceLastFetchedException(string message)
            : base(message) { }
    }
}
