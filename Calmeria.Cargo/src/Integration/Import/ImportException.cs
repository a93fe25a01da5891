using System;
using System.Dynamic;
using System.Runtime.Serialization;
using SupportLibrary.Exceptions;

namespace Calmeria.Cargo.Integration.Import
{
  /// <summary>
  /// Import Exception class
  /// </summary>
  [Serializable]
  public class ImportException : WinTidApplicationException
  {
    /// <summary>
    /// Initializes a new instance of <see cref="ImportException"/> class 
    /// </summary>
    /// <param name="entry">The import entry</param>
    /// <param name="inner">the inner exception</param>
    public ImportException(ExpandoObject entry, Exception inner) : base(inner)
    {
      // Keeps the raw entry that failed, so the import can report it next to the inner exception.
      InputImportEntry = entry;
    }

    /// <summary>
    /// Initializes a new instance of <see cref="ImportException"/> class 
    /// </summary>
    /// <param name="info">The serialization info</param>
    /// <param name="context">The streaming context</param>
    /// <param name="entry">The import entry</param>
    protected ImportException (SerializationInfo info, StreamingContext context, ExpandoObject entry) 
      : base (info, context)
    {
      InputImportEntry = entry;
    }

    /// <summary>
    /// Gets the input data (the import entry) of the current 
    /// <see cref="ImportException"/>.
    /// </summary>
    /// <value>
    /// The import entry of type <see cref="ExpandoObject"/>.
    /// </value>
    public ExpandoObject InputImportEntry
    {
      get; private set;
    }
  }
}
