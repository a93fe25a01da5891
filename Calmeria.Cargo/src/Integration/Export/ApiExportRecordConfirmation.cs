/*
 * Plain data holder pairing an export type and row sending id with an error code and message.
 */
namespace Calmeria.Cargo.Integration.Export
{
	public class ApiExportRecordConfirmation
	{
		public ExportTypeEnum ExportType { get; set; }
		public int RowSendingId { get; set; }
		public int ErrorCode { get; set; }
		public string ErrorMessage { get; set; }
	}
}
