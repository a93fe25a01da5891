/*
 * Contracts for one row of an export to an external API. IApiExportRecord holds the row's setup,
 * status, error details and sending id. It inherits IsChanged and IsNew from IPersistable and
 * hands out its payload as an IExportCargo.
 */
namespace Calmeria.Cargo.Integration.Export
{
    using Calmeria.Cargo.Felles;

    public interface IApiExportRecord : IPersistable
    {
        ExportTypeEnum ExportType { get; }
        int? RowId { get; }
        int SetupId { get; }
        int? RowSendingId { get; }
        ExportToApiRowStatusEnum Status { get; set; }
        System.DateTime Created { get; }
        string ExternalErrorMessage { get; set; }
        int? ExternalErrorCode { get; set; }
        long PositionId { get; set; }
        /// <summary>
        /// A new row and a failed row use separate setters, and the two flags below match them.
        /// </summary>
        void SetInitialRowSendingIdOnNewRow(int rowSendingId);
        void UpdateRowSendingIdOnFailedRow(int rowSendingId);
        bool RowSendingIdAdded { get; }
        bool RowSendingIdUpdated { get; }
        IExportCargo GetExportCargo { get; }
    }

    public interface IExportCargo
    {
        string ExternalPositionId { get; }
        string CorrelationId { get; }
        string PositionIdString { get; }
        System.DateTime Date { get; }
        string EmployeeWageNumber { get; }
        int FirmId { get; }
        int DepartmentId { get; }
        string DepartmentAlfaId { get; }
        System.Collections.Generic.IDictionary<string, string> FritekstListe { get; }
        long TransactionId { get; set; }
        string CorrelationIdDisplayValue { get; }
    }

}
