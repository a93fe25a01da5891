using System;
using System.Runtime.Serialization;
using SupportLibrary.Exceptions;

namespace Calmeria.Cargo.Integration.Export;

/// <summary>
/// Thrown for data-warehouse export failures.
/// </summary>
[Serializable]
public class ExportToDataWareHouseException : WinTidApplicationException
{
    /// <summary>
    ///     Constructor of ExportToDataWareHouseException
    /// </summary>
    /// <param name="message">Tells about error</param>
    public ExportToDataWareHouseException(string message)
        : base(message)
    {
    }

    /// <summary>
    ///     Constructor 2 for ExportToDataWareHouseException
    /// </summary>
    /// <param name="message">Message</param>
    /// <param name="inner">insider</param>
    public ExportToDataWareHouseException(string message, Exception inner)
        : base(message, inner)
    {
    }

    /// <summary>
    ///     Protected Constructor
    /// </summary>
    /// <param name="info">Serialization Info</param>
    /// <param name="context">stream</param>
    protected ExportToDataWareHouseException(SerializationInfo info, StreamingContext context)
        : base(info, context)
    {
    }
}
