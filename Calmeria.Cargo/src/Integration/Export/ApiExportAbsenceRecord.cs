/*
 * Represents one absence row stored for API export and converts it to and from AbsenceExportCargo.
 * FromAbsenceExportCargo builds an unpersisted record in New status from a cargo, and the full
 * constructor rebuilds a record from stored columns. GetExportCargo turns the stored values back
 * into a cargo for sending. Along the way fields are renamed: FirmId maps to CompanyId, Lonnart to
 * WageType, Fravaerskode to AbsenceCode, MSchema to Mschema and EmployeeDateOfBirth to
 * DateOfBirth. Row state such as RowId, Status and RowSendingId lives in ApiExportRecordBase.
 */
namespace Calmeria.Cargo.Integration.Export
{
	using System;

	public class ApiExportAbsenceRecord : ApiExportRecordBase
    {
        /// <summary>
        /// Leaves RowId null, so IsNew stays true until a RowId is assigned.
        /// </summary>
        public ApiExportAbsenceRecord() { }

        /// <summary>
        /// Rebuilds a stored row column by column; IsChanged and both RowSendingId flags start
        /// false, and a non-null rowId makes IsNew false.
        /// </summary>
        public ApiExportAbsenceRecord(
            ExportTypeEnum exportType,
            int? rowId,
            int setupId,
            int? rowSendingId,
            ExportToApiRowStatusEnum status,
            int? externalErrorCode,
            string externalErrorMessage,
            DateTime created,
            long positionId,
            string employeeWageNumber,
            int companyId,
            int departmentId,
            string departmentAlfaId,
            DateTime startDate,
            DateTime endDate,
            string wageType,
            int categoryType,
            double resultInHours,
            double resultInDays,
            int calendarDays,
            double percentage,
            int jobCategoryId,
            long employeePersonNumber,
            ExportResultIn exportResultOption,
            long transactionId,
            int absenceCode,
            long externalEmployeeId,
            int mschema,
            DateTime? dateOfBirth, 
            string externalPositionId, 
            string correlationId
            )
        {
            ExportType = exportType;
            RowId = rowId;
            SetupId = setupId;
            RowSendingId = rowSendingId;
            Status = status;
            ExternalErrorCode = externalErrorCode;
            ExternalErrorMessage = externalErrorMessage;
            Created = created;
            PositionId = positionId;
            EmployeeWageNumber = employeeWageNumber;
            CompanyId = companyId;
            DepartmentId = departmentId;
            DepartmentAlfaId = departmentAlfaId;
            StartDate = startDate;
            EndDate = endDate;
            WageType = wageType;
            CategoryType = categoryType;
            ResultInHours = resultInHours;
            ResultInDays = resultInDays;
            CalendarDays = calendarDays;
            Percentage = percentage;
            JobCategoryId = jobCategoryId;
            EmployeePersonNumber = employeePersonNumber;
            ExportResultOption = exportResultOption;
            TransactionId = transactionId;
            AbsenceCode = absenceCode;
            ExternalEmployeeId = externalEmployeeId;
            Mschema = mschema;
            DateOfBirth = dateOfBirth;
            ExternalPositionId = externalPositionId;
            CorrelationId = correlationId;
        }

        /// <summary>
        /// Private setters fix these values once the constructor or the initializer inside this
        /// class has run.
        /// </summary>
        public string EmployeeWageNumber { get; private set; }
        public int CompanyId { get; private set; }
        public int DepartmentId { get; private set; }
        public string DepartmentAlfaId { get; private set; }
        public DateTime StartDate { get; private set; }
        public DateTime EndDate { get; private set; }
        public string WageType { get; private set; }
        public int CategoryType { get; private set; }
        public double ResultInHours { get; private set; }
        public double ResultInDays { get; private set; }
        public int CalendarDays { get; private set; }
        public double Percentage { get; private set; }
        public int JobCategoryId { get; private set; }
        public long EmployeePersonNumber { get; private set; }
        public ExportResultIn ExportResultOption { get; private set; }
        public long TransactionId { get; private set; }
        public int AbsenceCode { get; private set; }
        public long ExternalEmployeeId { get; private set; }
        public int Mschema { get; private set; }
        public DateTime? DateOfBirth { get; private set; }

        public string ExternalPositionId { get; private set; }
        public string CorrelationId { get; private set; }

        /// <summary>
        /// Builds a new cargo on every read. The cargo constructor has no parameters for
        /// CalendarDays, MSchema, Percentage, TransactionId and RowSendingId, so they are set in
        /// the initializer, and FritekstListe is not stored here, so the cargo gets an empty one.
        /// </summary>
        public override IExportCargo GetExportCargo => new AbsenceExportCargo(
            ExternalPositionId, 
            CorrelationId,
            PositionId,
            EmployeeWageNumber,
            CompanyId,
            DepartmentId,
            DepartmentAlfaId,
            StartDate,
            EndDate,
            WageType,
            CategoryType,
            ResultInHours,
            ResultInDays,
            JobCategoryId,
            EmployeePersonNumber,
            ExportResultOption,
            ExternalEmployeeId,
            AbsenceCode,
            DateOfBirth)
        {
            CalendarDays = this.CalendarDays,
            MSchema = this.Mschema,
            Percentage = this.Percentage,
            TransactionId = this.TransactionId,
            RowSendingId = this.RowSendingId,
        };

        /// <summary>
        /// Creates an unpersisted record from a cargo. RowId and RowSendingId stay null, so
        /// SetInitialRowSendingIdOnNewRow only works once the row is saved and has a RowId. Created
        /// takes the local time of the call, and the cargo's own RowSendingId and FritekstListe are
        /// not carried over.
        /// </summary>
        public static ApiExportAbsenceRecord FromAbsenceExportCargo(AbsenceExportCargo cargo, int exportSetupId)
        {
            return new ApiExportAbsenceRecord
            {
                ExportType = ExportTypeEnum.F,
                SetupId = exportSetupId,
                Status = ExportToApiRowStatusEnum.New,
                Created = DateTime.Now,
                PositionId = cargo.PositionId,
                EmployeeWageNumber = cargo.EmployeeWageNumber,
                CompanyId = cargo.FirmId,
                DepartmentId = cargo.DepartmentId,
                DepartmentAlfaId = cargo.DepartmentAlfaId,
                StartDate = cargo.StartDate,
                EndDate = cargo.EndDate,
                WageType = cargo.Lonnart,
                CategoryType = cargo.CategoryType,
                ResultInHours = cargo.ResultInHours,
                ResultInDays = cargo.ResultInDays,
                CalendarDays = cargo.CalendarDays,
                Percentage = cargo.Percentage,
                JobCategoryId = cargo.JobCategoryId,
                EmployeePersonNumber = cargo.EmployeePersonNumber,
                ExportResultOption = cargo.ExportResultOption,
                TransactionId = cargo.TransactionId,
                AbsenceCode = cargo.Fravaerskode,
                ExternalEmployeeId = cargo.ExternalEmployeeId,
                Mschema = cargo.MSchema,
                DateOfBirth = cargo.EmployeeDateOfBirth,
                ExternalPositionId = cargo.ExternalPositionId,
                CorrelationId = cargo.CorrelationId,
            };
        }
    }
}
