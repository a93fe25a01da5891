using System.Data;
using SupportLibrary.Data;

namespace Calmeria.DataAccess.Jobb
{
  /// <summary>
  /// Data reader class that reads the 'pfeltNr' column.
  /// </summary>
  public class PfeltNrReader : DataReaderWrapper
  {
    /// <summary>
    /// Creates a new instance of the PfeltNrReader class for the specified data reader.
    /// </summary>
    /// <param name="reader"><see cref="System.Data.IDataReader">Data Reader</see> to wrap.</param>
    public PfeltNrReader(IDataReader reader) : base(reader, typeof(PfelNrReaderEnum))
    {
    }
    

    /// <summary>
    /// Member order sets the column index, so pfeltNr is index 0, which the getter reads through
    /// indexArray[0].
    /// </summary>
    private enum PfelNrReaderEnum
    {
      /// <summary>
      /// Index for the return column 'pfeltNr'.
      /// </summary>
      pfeltNr,
    }

    /// <summary>
    /// pfeltNr
    /// </summary>
    public string PfeltNr
    {
      // A DB null comes back as an empty string, so callers cannot tell null from empty.
      get
      {
        return SupportLibrary.Data.DataHelper.Null2EmptyString(dataReader[indexArray[0]]);
      }
    }
  }
}
