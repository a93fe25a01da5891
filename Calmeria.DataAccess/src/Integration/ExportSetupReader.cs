/*
 * Exposes the current row of an IDataReader over export setup rows as 24 typed properties. The
 * private enum type goes to DataReaderWrapper, and each getter reads dataReader at
 * indexArray[(int)member] for its own member, so the order in which the properties are declared
 * does not matter. Values are converted by column kind: Null2IntMin for integers, Null2EmptyString
 * for text, Int2bool for flags, a nullable conversion for the wage type and an enum cast for the
 * registration method.
 */
using System.Data;
using Calmeria.Cargo;
using SupportLibrary.Data;

namespace Calmeria.DataAccess.Integration {
  public class ExportSetupReader : DataReaderWrapper {
    /// <summary>
    /// Its 24 members take values 0 to 23 in declaration order. UseOtCriteria, for example, is slot
    /// 15 though its property is declared fifth, so inserting or moving a member shifts every later
    /// slot.
    /// </summary>
    private enum ExportSetupReaderEnum {
      SetupID = 0,
      SetupName,
      SetupType,
      BackupFiletoDB,
      Selection,
      Format,
      PunctuationMark,
      Footer,
      brukerID,
      ApprovalLevel,
      SumLevel,
      ApprovedMark,
      TransferredMark,
      ExportFileAction,
      ExportTransferOption,
      UseOtCriteria,
      FileEncode,
      FilePath,
      wage_type,
      assigned_employees,
      FileName,
      UseActualPercentage,
      RegistrationMethod,
      ExportFromRegistrations
    }

    public ExportSetupReader(IDataReader reader) :
        base(reader, typeof(ExportSetupReaderEnum)) {}

    public int SetUpId {
      get {
        return DataHelper.Null2IntMin(
          dataReader[indexArray[(int) ExportSetupReaderEnum.SetupID]]);
      }
    }

    public string SetUpName {
      get {
        return DataHelper.Null2EmptyString(
          dataReader[indexArray[(int) ExportSetupReaderEnum.SetupName]]);
      }
    }

    public string SetUpType {
      get {
        return DataHelper.Null2EmptyString(
          dataReader[indexArray[(int) ExportSetupReaderEnum.SetupType]]);
      }
    }

    /// <summary>
    /// Seven properties here are flags converted with Int2bool: this one, UseOtCriteria,
    /// ApprovedMark, TransferredMark, AssignedEmployeesOnly, UseActualPercentage and
    /// ExportFromRegistrations.
    /// </summary>
    public bool BackupFiletoDB {
      get {
        return DataHelper.Int2bool(
          dataReader[indexArray[(int) ExportSetupReaderEnum.BackupFiletoDB]]);
      }
    }

    public bool UseOtCriteria {
      get {
        return DataHelper.Int2bool(
          dataReader[indexArray[(int) ExportSetupReaderEnum.UseOtCriteria]]);
      }
    }

    public int Selection {
      get {
        return DataHelper.Null2IntMin(
          dataReader[indexArray[(int) ExportSetupReaderEnum.Selection]]);
      }
    }

    /// <summary>
    /// An integer read with Null2IntMin, unlike the string FieldFormat exposed by the format and
    /// header readers.
    /// </summary>
    public int Format {
      get {
        return DataHelper.Null2IntMin(
          dataReader[indexArray[(int) ExportSetupReaderEnum.Format]]);
      }
    }

    public string PunctuationMark {
      get {
        return DataHelper.Null2EmptyString(
          dataReader[indexArray[(int) ExportSetupReaderEnum.PunctuationMark]]);
      }
    }

    public string Footer {
      get {
        return DataHelper.Null2EmptyString(
          dataReader[indexArray[(int) ExportSetupReaderEnum.Footer]]);
      }
    }

    /// <summary>
    /// Returned as a string with Null2EmptyString, whereas the SetUpId column here is read with
    /// Null2IntMin.
    /// </summary>
    public string Bruker_Id {
      get {
        return DataHelper.Null2EmptyString(
          dataReader[indexArray[(int) ExportSetupReaderEnum.brukerID]]);
      }
    }

    public int ApprovalLevel {
      get {
        return DataHelper.Null2IntMin(
          dataReader[indexArray[(int) ExportSetupReaderEnum.ApprovalLevel]]);
      }
    }

    public int SumLevel {
      get {
        return DataHelper.Null2IntMin(
          dataReader[indexArray[(int) ExportSetupReaderEnum.SumLevel]]);
      }
    }

    public bool ApprovedMark {
      get {
        return DataHelper.Int2bool(
          dataReader[indexArray[(int) ExportSetupReaderEnum.ApprovedMark]]);
      }
    }

    public bool TransferredMark {
      get {
        return DataHelper.Int2bool(
          dataReader[indexArray[(int) ExportSetupReaderEnum.TransferredMark]]);
      }
    }

    public int ExportFileAction {
      get {
        return DataHelper.Null2IntMin(
          dataReader[indexArray[(int) ExportSetupReaderEnum.ExportFileAction]]);
      }
    }

    public int ExportTransferOption {
      get {
        return DataHelper.Null2IntMin(
          dataReader[indexArray[(int) ExportSetupReaderEnum.ExportTransferOption]]);
      }
    }

    public string FileEncode {
      get {
        return DataHelper.Null2EmptyString(
          dataReader[indexArray[(int) ExportSetupReaderEnum.FileEncode]]);
      }
    }

    public string FilePath {
      get {
        return DataHelper.Null2EmptyString(
          dataReader[indexArray[(int) ExportSetupReaderEnum.FilePath]]);
      }
    }

    /// <summary>
    /// The only getter here returning a nullable type. It uses
    /// NullableFieldToValueWithConversion&lt;int&gt; instead of going through Null2IntMin like the
    /// other integer columns.
    /// </summary>
    public int? WageType {
      get {
        return DataHelper.NullableFieldToValueWithConversion<int>(
          dataReader[indexArray[(int) ExportSetupReaderEnum.wage_type]]);
      }
    }

    /// <summary>
    /// The property name differs from its slot, assigned_employees; the conversion is Int2bool.
    /// </summary>
    public bool AssignedEmployeesOnly {
      get {
        return DataHelper.Int2bool(
          dataReader[indexArray[(int) ExportSetupReaderEnum.assigned_employees]]);
      }
    }

    public string FileName {
      get {
        return DataHelper.Null2EmptyString(
          dataReader[indexArray[(int) ExportSetupReaderEnum.FileName]]);
      }
    }

    public bool UseActualPercentage {
      get {
        return DataHelper.Int2bool(
          dataReader[indexArray[(int) ExportSetupReaderEnum.UseActualPercentage]]);
      }
    }

    /// <summary>
    /// The cast does not validate the integer, so a value with no RegistrationMethodEnum member
    /// still comes back as an enum value.
    /// </summary>
    public RegistrationMethodEnum
        RegistrationMethod {
      get {
        return (RegistrationMethodEnum) DataHelper.Null2IntMin
                   (dataReader[indexArray[(int) ExportSetupReaderEnum.RegistrationMethod]]);
      }
    }

    public bool ExportFromRegistrations {
      get {
        return DataHelper.Int2bool(
          dataReader[indexArray[(int) ExportSetupReaderEnum.ExportFromRegistrations]]);
      }
    }
  }
}
