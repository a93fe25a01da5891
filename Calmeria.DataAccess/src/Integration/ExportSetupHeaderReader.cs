/*
 * Exposes the current row of an IDataReader over exp_setup_header as typed properties. Passing the
 * private enum type to DataReaderWrapper ties each column to a slot. Every getter reads dataReader
 * at indexArray[(int)member] and converts the raw value with a DataHelper helper, so the
 * properties reflect whichever row the reader is on.
 */
using System.Data;
using Calmeria.Cargo;
using SupportLibrary.Data;

namespace Calmeria.DataAccess.Integration {
  /// <summary>
  /// This class is wrapper for IDataReader used to read contents from exp_setup_header
  /// </summary>
  public class ExportSetupHeaderReader : DataReaderWrapper {
    /// <summary>
    /// Values run from 0 to 7 in declaration order; is_footer holds slot 7 even though IsFooter is
    /// declared first below, and moving a member shifts every later slot.
    /// </summary>
    private enum ExportSetupHeaderReaderEnum {
      SetupID = 0,
      FieldID,
      FieldOrder,
      FieldFormat,
      FieldLength,
      Adjustment,
      FillCharacter,
      is_footer
    } ;

    public ExportSetupHeaderReader(IDataReader reader) : base(reader, typeof(ExportSetupHeaderReaderEnum)) {}

    /// <summary>
    /// The only boolean column in this reader, converted with Int2bool; the other getters use
    /// Null2IntMin or Null2EmptyString.
    /// </summary>
    public bool IsFooter {
      get {
        return DataHelper.Int2bool(
          dataReader[indexArray[(int) ExportSetupHeaderReaderEnum.is_footer]]);
      }
    }

    public int SetUpId {
      get {
        return DataHelper.Null2IntMin(
          dataReader[indexArray[(int) ExportSetupHeaderReaderEnum.SetupID]]);
      }
    }

    public int FieldID {
      get {
        return DataHelper.Null2IntMin(
          dataReader[indexArray[(int) ExportSetupHeaderReaderEnum.FieldID]]);
      }
    }

    public int FieldOrder {
      get {
        return DataHelper.Null2IntMin(
          dataReader[indexArray[(int) ExportSetupHeaderReaderEnum.FieldOrder]]);
      }
    }

    public string FieldFormat {
      get {
        return DataHelper.Null2EmptyString(
          dataReader[indexArray[(int) ExportSetupHeaderReaderEnum.FieldFormat]]);
      }
    }

    public int FieldLength {
      get {
        return DataHelper.Null2IntMin(
          dataReader[indexArray[(int) ExportSetupHeaderReaderEnum.FieldLength]]);
      }
    }

    public int Adjustment {
      get {
        return DataHelper.Null2IntMin(
          dataReader[indexArray[(int) ExportSetupHeaderReaderEnum.Adjustment]]);
      }
    }

    public string FillCharacter {
      get {
        return DataHelper.Null2EmptyString(
          dataReader[indexArray[(int) ExportSetupHeaderReaderEnum.FillCharacter]]);
      }
    }
   }
}
