/*
 * Exposes typed values from the current row of the wrapped IDataReader. The enum type is handed to
 * the base wrapper. Each property casts its enum member to int, uses that as an index into
 * indexArray to get the reader position, and converts the raw value through a DataHelper
 * null-handling call.
 */
using System;
using System.Data;
using System.Security.Cryptography;
using SupportLibrary.Data;

namespace Calmeria.DataAccess {
  /// <summary> 
  /// Reads DataReader. 
  /// <p/>
  /// Resultater per ansatt og dato
  /// </summary> 
  [Serializable()]
  public class AnsattDatoResultaterReader : DataReaderWrapper {

    /// <summary>
    /// The member ordinals are the indexes into indexArray, so every property lookup depends on the
    /// order of these members.
    /// </summary>
    private enum AnsattDatoResultaterEnum {
      ansatt_nr,
      dato,
      korrigert_resultat_min,
      skjema_arb_lengde
    };

    public AnsattDatoResultaterReader(IDataReader reader)
      : base(reader, typeof(AnsattDatoResultaterEnum)) {
    }

    public long AnsattNr {
      get {
        return DataHelper.Null2LongMin(dataReader[indexArray[(int)AnsattDatoResultaterEnum.ansatt_nr]]);
      }
    }

    public DateTime Dato {
      get {
        return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)AnsattDatoResultaterEnum.dato]]);
      }
    }

    public double KorrigertResultat {
      get {
        return DataHelper.Null2doubleMin(dataReader[indexArray[(int)AnsattDatoResultaterEnum.korrigert_resultat_min]]);
      }
    }

    /// <summary>
    /// The skjema_arb_lengde column is read as a DateTime rather than a number.
    /// </summary>
    public DateTime WorkHourLength {
      get {
        return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)AnsattDatoResultaterEnum.skjema_arb_lengde]]);
      }
    }
  } // End of class : AnsattDatoResultaterReader
} // End of namespace
