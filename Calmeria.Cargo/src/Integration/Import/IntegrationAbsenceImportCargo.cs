/*
 * Carries one absence record received for import, together with its approval status and import
 * status. IsCancelled and IsFailed are derived from the two status enums, ToString gives a
 * one-line summary, and Clone produces a field-by-field copy.
 */
using System;
using SupportLibrary.SupportLib;
using Calmeria.Cargo.Integration.Import.ImportCargo;

namespace Calmeria.Cargo.Integration.Import
{
  [Serializable]
  public class IntegrationAbsenceImportCargo
  {
    public string CorrelationId;
    public string ExternalId;
    public long ExternalEmployeeId;
    public DateTime StartDate;
    public DateTime EndDate;
    public double AbsencePercentage;
    public IntegrationAbsenceImportApprovalStatusEnum ApprovalStatus;
    public string ExternalAbsenceCode;
    public DateTime CreatedDate;
    public string CameFrom;
    /// <summary>
    /// StatusDate is the only field given a start value, the shared minimum date constant; the
    /// other date fields start at default(DateTime).
    /// </summary>
    public DateTime StatusDate = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
    public IntegrationAbsenceImportStatusEnum ImportStatus;
    public int ImportSystem;
    public string StatusMessage;
    public string EmployeeName;
    public string Department;

    public bool IsCancelled
    {
      get { return ApprovalStatus == IntegrationAbsenceImportApprovalStatusEnum.CANCELLED; }
    }

    public bool IsFailed
    {
      // Either failed status counts, whether the import ran automatically or manually.
      get { return ImportStatus == IntegrationAbsenceImportStatusEnum.AutoImportFailed || ImportStatus == IntegrationAbsenceImportStatusEnum.ManualImportFailed; }
    }

    public override string ToString()
    {
      return string.Format("{0} - from {1} to {2}, Status: {3}, ImportStatus: {4}, Message: {5}", ExternalEmployeeId, StartDate.ToShortDateString(), EndDate.ToShortDateString(), ApprovalStatus, ImportStatus, StatusMessage);
    }

    public IntegrationAbsenceImportCargo Clone()
    {
      // Every field is a value type, an enum or a string, so assigning a field of the clone never
      // changes the original.
      return (IntegrationAbsenceImportCargo)MemberwiseClone();
    }

    
  }
}
