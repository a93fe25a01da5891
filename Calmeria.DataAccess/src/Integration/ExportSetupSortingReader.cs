/*
 * Exposes the current row of an IDataReader over exp_setup_sorting as five typed properties. Each
 * property reads the slot its private enum member names, through the base DataReaderWrapper's
 * indexArray and dataReader.
 */
using System.Data;

using SupportLibrary.Data;

namespace Calmeria.DataAccess.Integration {
  /// <summary>
  /// This class is a wrapper for a IDataReader used to read contents from exp_setup_sorting
  /// </summary>
  public class ExportSetupSortingReader : DataReaderWrapper {
    /// <summary>
    /// Values run from 0 to 4 in declaration order; reordering them changes which slot each getter
    /// reads.
    /// </summary>
    private enum ExportSetupSortingReaderEnum {
      setUpId = 0,
      criteria,
      sortOrder,
      sortType,
      generateNewFile
    }
    
    public ExportSetupSortingReader(IDataReader reader) :
        base(reader, typeof( ExportSetupSortingReaderEnum )) {}

    public int SetUpId {
      get {
        return DataHelper.Null2IntMin(dataReader[indexArray[(int) ExportSetupSortingReaderEnum.setUpId]]);
      }
    }

    public int Criteria {
      get {
        return DataHelper.Null2IntMin(dataReader[indexArray[(int) ExportSetupSortingReaderEnum.criteria]]);
      }
    }

    public int SortOrder {
      get {
        return DataHelper.Null2IntMin(dataReader[indexArray[(int) ExportSetupSortingReaderEnum.sortOrder]]);
      }
    }

    public int SortType {
      get {
        return DataHelper.Null2IntMin(dataReader[indexArray[(int) ExportSetupSortingReaderEnum.sortType]]);
      }
    }

    /// <summary>
    /// The only boolean here, converted with Int2bool; the other four getters use Null2IntMin.
    /// </summary>
    public bool GenerateNewFile {
      get {
        return DataHelper.Int2bool(dataReader[indexArray[(int) ExportSetupSortingReaderEnum.generateNewFile]]);
      }
    }
  }
}
