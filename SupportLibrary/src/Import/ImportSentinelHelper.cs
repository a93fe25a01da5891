using System;

namespace SupportLibrary.Import {
  /// <summary>
  /// Legacy "null" text sentinel marking a column as NULL.
  /// </summary>
  public static class ImportSentinelHelper {
    /// <summary>
    /// The match trims surrounding space and ignores case, so " NULL " counts as the sentinel and
    /// "nullable" does not.
    /// </summary>
    private const string NullSentinel = "null";

    /// <summary>
    /// Returns true when the supplied cell value matches the recognized NULL sentinel.
    /// Null/empty/whitespace inputs always return false.
    /// </summary>
    public static bool IsNullSentinel(string value) {
      return !string.IsNullOrWhiteSpace(value) &&
             string.Equals(value.Trim(), NullSentinel, StringComparison.OrdinalIgnoreCase);
    }

    public static string RecognizedNullSentinel => NullSentinel;
  }
}
