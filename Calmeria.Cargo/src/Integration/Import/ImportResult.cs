using System;
using System.Collections.Generic;

namespace Calmeria.Cargo.Integration.Import
{
  /// <summary>
  /// Import results
  /// </summary>
  /// <typeparam name="T">The record type</typeparam>
  [Serializable]
  public class ImportResult<T>
  {
    /// <summary>
    /// Gets or sets the successfully processed records.
    /// </summary>
    /// <value>
    /// The list of records of type <typeparamref name="T"/>.
    /// </value>
    public List<T> Records { get; set; }
    /// <summary>
    /// Get or sets the total record count provided for the import.
    /// </summary>
    /// <value>
    /// The total record count.
    /// </value>
    public int TotalRecordCount { get; set; }
    /// <summary>
    /// Gets or sets the failed record count.
    /// </summary>
    /// <value>
    /// The number of records that failed import.
    /// </value>
    public int FailedRecordCount { get; set; }
    /// <summary>
    /// Gets or sets the successful record count.
    /// </summary>
    /// <value>
    /// The number of records that successfully imported.
    /// </value>
    public int SuccessfulRecordCount { get; set; }
    /// <summary>
    /// Gets or sets a value indicating whether this instance has errors.
    /// </summary>
    /// <value>
    /// <c>true</c> if this instance has errors; otherwise, <c>false</c>.
    /// </value>
    public bool HasErrors { get; set; }
    /// <summary>
    /// Gets or sets the exceptions.
    /// </summary>
    /// <value>
    /// The import exceptions.
    /// </value>
    public List<Exception> Exceptions { get; set; }
  }
}
