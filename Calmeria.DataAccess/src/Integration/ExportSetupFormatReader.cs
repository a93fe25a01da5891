/*
 * Exposes the current row of an IDataReader over export_setup_format as typed properties, one per
 * column. The enum type handed to DataReaderWrapper fixes the column slots, and each getter reads
 * dataReader at the indexArray entry for its slot, converting with Null2IntMin or
 * Null2EmptyString.
 */
using System.Data;

using SupportLibrary.Data;

namespace Calmeria.DataAccess.Integration {
  /// <summary>
  /// This class is a wrapper for a IDataReader used to read contents from export_setup_format
  /// </summary>
  public class ExportSetupFormatReader : DataReaderWrapper {
    /// <summary>
    /// Values run from 0 to 7 in declaration order, so reordering or inserting a member changes
    /// which slot the later getters read.
    /// </summary>
    private enum ExportSetupFormatReaderEnum {
      setUpId = 0,
      fieldID,
      fieldFormat,
      fieldLength,
      adjustment,
      fillCharacter,
      fieldOrderID,
      display_filter
    } ;

    public ExportSetupFormatReader(IDataReader reader) :
        base(reader, typeof( ExportSetupFormatReaderEnum )) {}

    public int SetUpId {
      get {
        return DataHelper.Null2IntMin(dataReader[indexArray[(int) ExportSetupFormatReaderEnum.setUpId]]);
      }
    }

    public int FieldID {
      get {
        return DataHelper.Null2IntMin(dataReader[indexArray[(int) ExportSetupFormatReaderEnum.fieldID]]);
      }
    }

    public string FieldFormat {
      get {
        return DataHelper.Null2EmptyString(dataReader[indexArray[(int) ExportSetupFormatReaderEnum.fieldFormat]]);
      }
    }

    public int FieldLength {
      get {
        return DataHelper.Null2IntMin(dataReader[indexArray[(int) ExportSetupFormatReaderEnum.fieldLength]]);
      }
    }

    public int Adjustment {
      get {
        return DataHelper.Null2IntMin(dataReader[indexArray[(int) ExportSetupFormatReaderEnum.adjustment]]);
      }
    }

    public string FillCharacter {
      get {
        return DataHelper.Null2EmptyString(dataReader[indexArray[(int) ExportSetupFormatReaderEnum.fillCharacter]]);
      }
    }

    public int FieldOrderID {
      get {
        return DataHelper.Null2IntMin(dataReader[indexArray[(int) ExportSetupFormatReaderEnum.fieldOrderID]]);
      }
    }

    public string DisplayFilter {
      get {
        // Reads slot 7 by literal, which is the value of display_filter, so unlike the other
        // getters it will not follow a change to the enum.
        return DataHelper.Null2EmptyString(dataReader[indexArray[7]]);
      }
    }
  }
}
